using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BririTor.ChannelManagementModule.Presenter;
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

        /// <summary>
        /// The controller sets the presenter's commands after the presenter became the
        /// DataContext, and setting them tells no binding, so each control reads its command when
        /// it is used.
        /// </summary>
        private ChannelManagementPresenter Presenter
        {
            get { return (ChannelManagementPresenter)DataContext; }
        }

        void OnListViewLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void ChannelListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Presenter.ChannelSelectedCommand.Execute(e);
        }

        /// <summary>
        /// Raised by the address box's text box once both its Text and the binding are current,
        /// for a typed address and for one picked from the list alike.
        /// </summary>
        private void LNVRServerAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            Presenter.LNVRServerInputNewOneCommand.Execute(e);
            Presenter.LNVRServerSelectionChangedCommand.Execute(e);
        }

        private void ChangeLNVRServerButton_Click(object sender, RoutedEventArgs e)
        {
            Presenter.ChangeLNVRServerSettingWindowCommand.Execute(null);
        }

        private void ConfirmLNVRServerButton_Click(object sender, RoutedEventArgs e)
        {
            Presenter.ConfirmChangeLNVRServerCommand.Execute(Presenter.NewLNVRServerAddress);
        }

        private void CancelLNVRServerButton_Click(object sender, RoutedEventArgs e)
        {
            Presenter.CancelChangeLNVRServerCommand.Execute(null);
        }

        private void ReconnectButton_Click(object sender, RoutedEventArgs e)
        {
            Presenter.ReconnectToCurrentChannelCommand.Execute(ChannelListView.SelectedItem);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Presenter.RefreshChannelFromLNVRCommand.Execute(null);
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
