using System.ComponentModel;

namespace BririTor.Common.ViewModel
{
    /// <summary>
    /// One row of the channel list. RegionSet changes while the list shows it, so it tells the
    /// view.
    /// </summary>
    public class ChannelInfoModel : INotifyPropertyChanged
    {
        private int regionSet;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ChannelID { get; set; }

        public int InputNumber { get; set; }

        public string ChannelType { get; set; }

        public string ChannelXML { get; set; }

        public int RegionSet
        {
            get { return regionSet; }
            set
            {
                if (value != regionSet)
                {
                    regionSet = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("RegionSet"));
                    }
                }
            }
        }
    }
}
