using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririTor.Common.I18N;
using BririTor.Common.MVPInterface;
using BririTor.Common.ViewModel;

namespace BririTor.ChannelManagementModule.View
{
    /// <summary>
    /// ChannelManagementView.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelManagementView : UserControl,IView
    {
        public ChannelManagementView()
        {
            InitializeComponent();
        }

        void OnListViewLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void ChannelListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Up and Down are swallowed so the arrow keys never move the selection; the mouse is the
        /// only way to change channels.
        /// </summary>
        private void ArrowKeys_Down(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Explicit implementation lets the presenter set the binding source through IView without
        /// knowing the concrete control.
        /// </summary>
        object IView.DataContext
        {
            set { DataContext = value; }
        }
    }
}
