using System.Windows;
using BririTor.Common.AppEvents;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;

namespace BririTor.Shell
{
    /// <summary>
    /// Shows the views of region ChannelManagementRegion and the text of a connection under way,
    /// and publishes its key presses.
    /// </summary>
    public partial class ShellWindow : Window
    {
        public ShellWindow(IEventAggregator eventAggregator, IRegionManager regionManager)
        {
            InitializeComponent();
            channelManagementRegion.ItemsSource = regionManager.Regions["ChannelManagementRegion"].Views;
            eventAggregator.GetEvent<ConnectingEvent>().Subscribe(OnConnecting, true);
            KeyDown += (sender, e) => eventAggregator.GetEvent<KeyboardKeyDownEvent>().Publish(e);
        }

        private void OnConnecting(ConnectingEventArgs e)
        {
            connectingText.Text = e.Message;
            connectingText.Visibility = e.IsConnecting ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
