/*
 * Holds the bindable state behind the channel management view: the channel list, the server
 * address list, the current and pending server credentials, and flags that enable or disable
 * controls. Every property setter raises a change notification only when the new value differs
 * from the stored one. The commands are public settable properties that this class never assigns,
 * so they stay null until set from outside, and the view calls them from its event handlers. The
 * constructor subscribes to the three region-adding events so that IsAddingRegion follows them.
 * The two lists are filled in place by the Intialize methods, and the view's selection is set
 * directly on its list control.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using BririTor.ChannelManagementModule.View;
using BririTor.Common.AppEvents;
using BririTor.Common.I18N;
using BririTor.Common.MVPBase;
using BririTor.Common.ViewModel;
using Microsoft.Practices.Prism.Events;
using Unity;
using System.Collections.ObjectModel;
using BririTor.Common.Extension;

namespace BririTor.ChannelManagementModule.Presenter
{
    public class ChannelManagementPresenter : PresenterBase
    {
        private IUnityContainer container;
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Set true by the start-adding-region event and false by the confirm or cancel event,
        /// through the handlers at the end of this class.
        /// </summary>
        private bool isAddingRegion;
        private bool isChangingLNVRServer;

        /// <summary>
        /// Starts as the default address read from the label resources under the key
        /// DefaultLNVRServerAddress. The credential strings and the new-server strings start empty
        /// rather than null.
        /// </summary>
        private string currentLNVRServerAddress = UILabelResource.GetValue("DefaultLNVRServerAddress");
        private string currentLNVRServerUserName = string.Empty;
        private string currentLNVRServerPassword = string.Empty;
        private string newLNVRServerAddress = string.Empty;
        private string newLNVRServerUserName = string.Empty;
        private string newLNVRServerPassword = string.Empty;

        /// <summary>
        /// Both collections are created once in the constructor and never replaced; only their
        /// contents change.
        /// </summary>
        private ObservableCollection<ChannelInfoModel> channelInfoList;
        private ObservableCollection<string> lnvrServerList;
        
        /// <summary>
        /// Connect and reload start enabled, while the confirm, reconnect and disable-list flags
        /// start false until something sets them.
        /// </summary>
        private bool canConnectLNVRServer = true;
        private bool canConfirmLNVRServerAddress;
        private bool canReconnectToCurrentChannel;
        private bool canReloadLNVRSeverChannelInfo = true;
        private bool disableChannelList;
        
        /// <summary>
        /// Null until assigned from outside this class, because the presenter never sets any
        /// command itself.
        /// </summary>
        public ICommand LNVRServerInputNewOneCommand { get; set; }
        
        public ICommand ReconnectToCurrentChannelCommand { get; set; }

        public ICommand ChannelSelectedCommand { get; set; }

        public ICommand RefreshChannelFromLNVRCommand { get; set; }

        public ICommand ConfirmChangeLNVRServerCommand { get; set; }

        public ICommand CancelChangeLNVRServerCommand { get; set; }

        public ICommand ChangeLNVRServerSettingWindowCommand { get; set; }

        public ICommand LNVRServerSelectionChangedCommand { get; set; }

        public bool CanReconnectToCurrentChannel
        {
            get { return canReconnectToCurrentChannel; }
            set
            {
                // Setting the same value again raises no notification; every flag property below
                // follows this pattern.
                if (value != this.canReconnectToCurrentChannel)
                {
                    this.canReconnectToCurrentChannel = value;
                    // Names the property through an expression instead of a string literal.
                    OnPropertyChanged(() => CanReconnectToCurrentChannel);
                }
            }
        }

        public bool DisableChannelList
        {
            get { return disableChannelList; }
            set
            {
                if (value != this.disableChannelList)
                {
                    this.disableChannelList = value;
                    OnPropertyChanged(() => DisableChannelList);
                }
            }
        }

        public bool CanReloadLNVRSeverChannelInfo
        {
            get { return canReloadLNVRSeverChannelInfo; }
            set
            {
                if (value != this.canReloadLNVRSeverChannelInfo)
                {
                    this.canReloadLNVRSeverChannelInfo = value;
                    OnPropertyChanged(() => CanReloadLNVRSeverChannelInfo);
                }
            }
        }

        public bool CanConfirmLNVRServerAddress
        {
            get { return canConfirmLNVRServerAddress; }
            set
            {
                if (value != this.canConfirmLNVRServerAddress)
                {
                    this.canConfirmLNVRServerAddress = value;
                    OnPropertyChanged(() => CanConfirmLNVRServerAddress);
                }
            }
        }

        public bool CanConnectLNVRServer
        {
            get { return canConnectLNVRServer; }
            set
            {
                if (value != this.canConnectLNVRServer)
                {
                    this.canConnectLNVRServer = value;
                    OnPropertyChanged(() => CanConnectLNVRServer);
                }
            }
        }

        public string NewLNVRServerAddress
        {
            get { return newLNVRServerAddress; }
            set
            {
                // A null value is ignored and the old address kept. The check compares the
                // untrimmed value, so with "abc" stored, setting " abc " passes the check, stores
                // "abc" again and still raises a notification.
                if (value != newLNVRServerAddress && null != value)
                {
                    newLNVRServerAddress = value;
                    newLNVRServerAddress = newLNVRServerAddress.Trim();
                    OnPropertyChanged(() => NewLNVRServerAddress);
                }
            }
        }

        public string NewLNVRServerUserName
        {
            get { return newLNVRServerUserName; }
            set
            {
                // Whitespace is trimmed after the comparison, as for the address, so " user " is
                // stored as "user".
                if (value != newLNVRServerUserName)
                {
                    newLNVRServerUserName = value;
                    newLNVRServerUserName = newLNVRServerUserName.Trim();
                    OnPropertyChanged(() => NewLNVRServerUserName);
                }
            }
        }

        public string NewLNVRServerPassword
        {
            get { return newLNVRServerPassword; }
            set
            {
                // The password is trimmed too, so leading and trailing spaces never reach the
                // stored value.
                if (value != newLNVRServerPassword)
                {
                    newLNVRServerPassword = value;
                    newLNVRServerPassword = newLNVRServerPassword.Trim();
                    OnPropertyChanged(() => NewLNVRServerPassword);
                }
            }
        }

        public string CurrentLNVRServerAddress
        {
            get { return currentLNVRServerAddress; }
            set
            {
                // Current values are stored exactly as given, without the trimming applied to the
                // new-server values.
                if (value != currentLNVRServerAddress)
                {
                    currentLNVRServerAddress = value;
                    OnPropertyChanged(() => CurrentLNVRServerAddress);
                }
            }
        }

        public string CurrentLNVRServerUserName
        {
            get { return currentLNVRServerUserName; }
            set
            {
                if (value != currentLNVRServerUserName)
                {
                    currentLNVRServerUserName = value;
                    OnPropertyChanged(() => CurrentLNVRServerUserName);
                }
            }
        }

        public string CurrentLNVRServerPassword
        {
            get { return currentLNVRServerPassword; }
            set
            {
                if (value != currentLNVRServerPassword)
                {
                    currentLNVRServerPassword = value;
                    OnPropertyChanged(() => CurrentLNVRServerPassword);
                }
            }
        }


        public bool IsChangingLNVRServer
        {
            get { return isChangingLNVRServer; }
            set
            {
                if (value != this.isChangingLNVRServer)
                {
                    this.isChangingLNVRServer = value;
                    OnPropertyChanged(() => IsChangingLNVRServer);
                }
            }
        }

        public bool IsAddingRegion
        {
            get { return isAddingRegion; }
            set
            {
                if (value != this.isAddingRegion)
                {
                    this.isAddingRegion = value;
                    OnPropertyChanged(() => IsAddingRegion);
                }
            }
        }

        /// <summary>
        /// Read-only, so the view binds to one instance for the presenter's lifetime, and
        /// IntializeChannelInfoList refills that same instance.
        /// </summary>
        public ObservableCollection<ChannelInfoModel> ChannelInfoList
        {
            get
            {
                return channelInfoList;
            }
        }

        public ObservableCollection<string> LNVRServerList
        {
            get
            {
                return lnvrServerList;
            }
        }

        
        /// <summary>
        /// Hands the view to the base class. The region events are subscribed with strong
        /// references, and both collections exist before any Intialize call can fill them.
        /// </summary>
        public ChannelManagementPresenter(IUnityContainer container,IEventAggregator eventAggregator,ChannelManagementView channelManagementView):base(channelManagementView)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;

            this.eventAggregator.GetEvent<StartAddingRegionEvent>().Subscribe(OnStartAddingRegion, true);
            this.eventAggregator.GetEvent<ConfirmAddingRegionEvent>().Subscribe(OnConfirmAddingRegion, true);
            this.eventAggregator.GetEvent<CancelAddingRegionEvent>().Subscribe(OnCancelAddingRegion, true);

            this.channelInfoList = new ObservableCollection<ChannelInfoModel>();
            this.lnvrServerList = new ObservableCollection<string>();
        }

        public void IntializeChannelInfoList(IEnumerable<ChannelInfoModel> channelInfoList)
        {
            // Fills the existing collection through the Copy extension instead of assigning a new
            // one, so bindings to ChannelInfoList keep the same object.
            this.channelInfoList.Copy(channelInfoList);
        }

        public void IntializeLNVRServerList(IEnumerable<string> lnvrServerList)
        {
            // Fills the server address list in place, in the same way as the channel list.
            this.lnvrServerList.Copy(lnvrServerList);
        }

        /// <summary>
        /// Selects the given model on the view's list control directly rather than through a bound
        /// property.
        /// </summary>
        public void SetListViewSelectedItem(ChannelInfoModel removedChannel)
        {
            var channelListView = base.View as ChannelManagementView;
            channelListView.ChannelListView.SelectedItem = removedChannel;
        }

        /// <summary>
        /// Walks the list's source collection in order and selects the first channel whose
        /// ChannelID matches. With IDs 3, 5, 5 and channelID 5, the first 5 is chosen. With no
        /// match, the selection is left unchanged.
        /// </summary>
        public void SetListViewSelectedItem(int channelID)
        {
            var channelListView = base.View as ChannelManagementView;
            foreach (ChannelInfoModel channel in channelListView.ChannelListView.Items.SourceCollection)
            {
                if (channel.ChannelID == channelID)
                {
                    channelListView.ChannelListView.SelectedItem = channel;
                    break;
                }
            }
        }

        private void OnStartAddingRegion(object payload)
        {
            IsAddingRegion = true;
        }

        /// <summary>
        /// Confirming and cancelling both end the adding state, and the payloads of all three
        /// events are ignored.
        /// </summary>
        private void OnConfirmAddingRegion(object payload)
        {
            IsAddingRegion = false;
        }

        private void OnCancelAddingRegion(object payload)
        {
            IsAddingRegion = false;
        }
    }
}
