/*
 * Drives the channel-management panel: it wires commands on ChannelManagementPresenter, listens to
 * application events, and connects to an LNVR server whose channels fill the list. Connecting runs
 * LNVRChannelManager.RefreshLNVRChannelList on a BackgroundWorker. On success, the New* address,
 * user name and password become the Current* ones and are saved in an XML history file under the
 * common application data folder. Selecting or reconnecting a channel first publishes
 * RequestToValidateChannelStatus, which this class handles itself: a worker checks whether the
 * channel list is out of date, then either publishes ValidateChannelStatusSuccess back to this
 * class or shows an error and asks for a reload. Workers share latestBackgroundWorker, and results
 * from any worker that is no longer the latest are dropped. Initialize must be called after
 * construction to place the view and start the first connection.
 */
using BririTor.ChannelManagementModule.Presenter;
using BririTor.Common.AppEvents;
using BririTor.Common.AppLogger;
using BririTor.Common.DataModel;
using BririTor.Common.Delegates;
using BririTor.Common.I18N;
using BririTor.Common.MVPInterface;
using BririTor.Common.UserControls;
using BririTor.Common.ViewModel;
using BririTor.LogicLayer;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace BririTor.ChannelManagementModule.Controller
{
    /// <summary>
    /// Works on the UI only through ChannelManagementPresenter and the event aggregator. Its state
    /// is read and written on the UI thread, apart from what the worker DoWork lambdas read.
    /// </summary>
    public class ChannelManagementController : IController
    {
        /// <summary>
        /// Used when the LNVRServerConnectionInfoFileName app setting is missing; the name is
        /// appended to applicationDataPath.
        /// </summary>
        private const string DefaultLNVRServerConnectionInfoFileName = "LNVRServerConnectionInfo.xml";

        private readonly IUnityContainer container;

        private readonly IEventAggregator eventAggregator;

        private readonly IRegionManager regionManager;

        /// <summary>
        /// In-memory copy of the server history file. RefreshLNVRServerList loads or creates it,
        /// UpdateLNVRServerConnectionInfo changes it and writes it back, and
        /// OnLNVRServerSelectionChangedCommand searches it by address.
        /// </summary>
        private LNVRServerConnectionInfo lnvrServerConnectionInfo;

        private int lnvrServerHistoryCount;

        /// <summary>
        /// Used to mark if going to refresh the channel list for LNVR server.
        /// </summary>
        private bool needRefreshChannelInfo = true;

        /// <summary>
        /// Used to mark if going to change current video channel source
        /// </summary>
        private bool needChangeVideoSource = true;

        /// <summary>
        /// Whether to need to reset LNVR server
        /// </summary>
        private bool needResetLNVRServer = false;

        /// <summary>
        /// Used to store the Removed Channel For GoToChannelAfterRemoved
        /// </summary>
        private ChannelInfoModel removedChannel = null;

        /// <summary>
        /// Indicating whether is reloading the channel info or not
        /// </summary>
        private bool isReloadingChannelInfo = false;

        /// <summary>
        /// Stores the channel selected when create a new channel instance
        /// </summary>
        private int selectedChannelID = 0;

        /// <summary>
        /// The worker whose results still count. Each new refresh or validation replaces it, and
        /// completion and error paths compare their own worker with it, so a superseded worker's
        /// outcome is ignored. Setting it to null abandons whatever is running.
        /// </summary>
        private BackgroundWorker latestBackgroundWorker = null;

        /// <summary>
        /// Channel taken from the last selection change. It is held while its status is validated
        /// and published once ValidateChannelStatusSuccess arrives for ChannelSelectionChanged.
        /// </summary>
        private object currentChannelSelectedCommandPayload = null;

        /// <summary>
        /// Payload of the last reconnect command, held the same way until validation succeeds for
        /// the Reconnect requester.
        /// </summary>
        private object reconnectCommandPayload = null;

        /// <summary>
        /// Starts as a relative folder; the first RefreshLNVRServerList or
        /// UpdateLNVRServerConnectionInfo call roots it under the common application data folder.
        /// Later Path.Combine calls return it unchanged because a rooted second argument wins, so
        /// the folder is never nested twice.
        /// </summary>
        private string applicationDataPath = @"Elrevex\Hybrid Card VMD Configuration\";

        public ChannelManagementController(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;

            // Each subscription passes true to keep a strong reference, so the aggregator holds
            // this controller and the handlers are not lost to garbage collection.
            this.eventAggregator.GetEvent<ConfirmChangingLNVRServerEvent>().Subscribe(OnConfirmChangeLNVRServer, true);
            this.eventAggregator.GetEvent<ConfirmAddingRegionEvent>().Subscribe(OnConfirmAddingRegion, true);

            this.eventAggregator.GetEvent<GoToRemovedChannelEvent>().Subscribe(OnGoToRemovedChannel, true);

            this.eventAggregator.GetEvent<ReadyToReloadChannelListEvent>().Subscribe(OnReadyToReloadChannelList, true);

            this.eventAggregator.GetEvent<KeyboardKeyDownEvent>().Subscribe(OnKeyboardKeyDown, true);

            // This controller both requests and performs channel validation.
            // OnValidateChannelStatus handles the request, and the two success subscribers below
            // each act only when the requester in the payload matches their own case.
            this.eventAggregator.GetEvent<RequestToValidateChannelStatus>().Subscribe(OnValidateChannelStatus, true);
            this.eventAggregator.GetEvent<ValidateChannelStatusSuccess>().Subscribe(OnReadyToHandleChannelSelectedCommand, true);
            this.eventAggregator.GetEvent<ValidateChannelStatusSuccess>().Subscribe(ReadyToHandleReconnectCommand, true);

            // Maximum number of saved servers. A value such as "5" keeps five history entries;
            // text that is not a number leaves the count at 0.
            Int32.TryParse(ConfigurationManager.AppSettings["LNVRServerHistoryCount"].ToString(), out lnvrServerHistoryCount);

            // Resolves the presenter that Initialize and every handler use and attaches its
            // commands.
            InitializePresenters();
        }

        #region IController Members

        /// <summary>
        /// Public on used to get and set a value 
        /// indicating whether to reset LNVR server
        /// </summary>
        public bool NeedResetLNVRServer
        {
            get
            {
                return needResetLNVRServer;
            }
            set
            {
                needResetLNVRServer = value;
            }
        }

        /// <summary>
        /// Public one used to get and set the ID
        /// of the selected channel
        /// </summary>
        public int SelectedChannelID
        {
            get
            {
                return selectedChannelID;
            }
            set
            {
                selectedChannelID = value;
            }
        }

        /// <summary>
        /// Gets or sets the channel management presenter.
        /// </summary>
        /// <value>The channel management presenter.</value>
        private ChannelManagementPresenter ChannelManagementPresenter { get; set; }

        /// <summary>
        /// initialize the controller
        /// </summary>
        public void Initialize()
        {
            this.regionManager.Regions["ChannelManagementRegion"].Add(ChannelManagementPresenter.View);
            // Loading the history first fills the Current* address, user name and password from
            // the most recently used server, which the else branch copies.
            RefreshLNVRServerList();
            // Command-line arguments are taken in order as server address, user name, password and
            // initial channel ID. An empty first argument falls back to the saved server, but a
            // fourth argument still sets the channel.
            string[] args = Application.Current.Properties["CommandLineArgs"] as string[];
            if (args.Count() != 0 && args[0] != null && !args[0].Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                ChannelManagementPresenter.NewLNVRServerAddress = args[0];
                if (args.Count() > 1 && args[1] != null)
                {
                    ChannelManagementPresenter.NewLNVRServerUserName = args[1];
                }
                if (args.Count() > 2 && args[2] != null)
                {
                    ChannelManagementPresenter.NewLNVRServerPassword = args[2];
                }
            }
            else
            {
                ChannelManagementPresenter.NewLNVRServerAddress = ChannelManagementPresenter.CurrentLNVRServerAddress;
                ChannelManagementPresenter.NewLNVRServerUserName = ChannelManagementPresenter.CurrentLNVRServerUserName;
                ChannelManagementPresenter.NewLNVRServerPassword = ChannelManagementPresenter.CurrentLNVRServerPassword;
            }
            // The refresh runs on a worker. Its completion handler reads SelectedChannelID and is
            // raised through the UI dispatcher after this method returns, so the ID set below
            // still applies to the first connection.
            RefreshChannelInfoList();
            if (args.Count() > 3 && args[3] != null && !args[3].Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                // For an argument of " 12 ", the trimmed text parses to 12, which is the channel
                // selected once the list arrives.
                SelectedChannelID = Int32.Parse(args[3].Trim());
            }
            // RefreshChannelInfoList turned confirmation off; it is switched back on so an address
            // can be confirmed while the first connection is pending.
            ChannelManagementPresenter.CanConfirmLNVRServerAddress = true;
        }

        #endregion

        /// <summary>
        /// Initialize all the presenters
        /// </summary>
        private void InitializePresenters()
        {
            // Resolved through the Unity container, then given one DelegateCommand per view
            // action, each bound to a private handler of this class.
            ChannelManagementPresenter = container.Resolve<ChannelManagementPresenter>();
            ChannelManagementPresenter.ChannelSelectedCommand = new DelegateCommand<object>(OnChannelSelectedCommand);
            ChannelManagementPresenter.RefreshChannelFromLNVRCommand = new DelegateCommand<object>(OnRefreshChannelFromLNVRCommand);
            ChannelManagementPresenter.ChangeLNVRServerSettingWindowCommand = new DelegateCommand<object>(OnChangeLNVRServerSettingWindowCommand);
            ChannelManagementPresenter.ConfirmChangeLNVRServerCommand = new DelegateCommand<object>(OnConfirmChangeLNVRServerCommand);

            ChannelManagementPresenter.LNVRServerSelectionChangedCommand = new DelegateCommand<RoutedEventArgs>(OnLNVRServerSelectionChangedCommand);
            ChannelManagementPresenter.LNVRServerInputNewOneCommand = new DelegateCommand<RoutedEventArgs>(OnLNVRServerInputNewOneCommand);
            ChannelManagementPresenter.CancelChangeLNVRServerCommand = new DelegateCommand<object>(OnCancelChangeLNVRServerCommand);
            ChannelManagementPresenter.ReconnectToCurrentChannelCommand = new DelegateCommand<object>(OnReconnectToCurrentChannelCommand);
        }

        /// <summary>
        /// Enter confirms the typed address only when confirmation is enabled and an address
        /// exists. Escape closes the server setting only while it is open, taking the same path as
        /// the cancel command.
        /// </summary>
        private void OnKeyboardKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && ChannelManagementPresenter.CanConfirmLNVRServerAddress && !String.IsNullOrEmpty(ChannelManagementPresenter.NewLNVRServerAddress))
            {
                OnConfirmChangeLNVRServerCommand(ChannelManagementPresenter.NewLNVRServerAddress);
            }

            if (e.Key == Key.Escape && ChannelManagementPresenter.IsChangingLNVRServer)
            {
                OnCancelChangeLNVRServerCommand(null);
            }
        }

        /// <summary>
        /// Enables confirmation once the text box that raised the event holds non-blank text. Blank
        /// text leaves the flag as it was rather than clearing it.
        /// </summary>
        private void OnLNVRServerInputNewOneCommand(RoutedEventArgs e)
        {
            TextBox inputTextBox = e.OriginalSource as TextBox;
            if (inputTextBox != null && !inputTextBox.Text.Trim().Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
            {
                ChannelManagementPresenter.CanConfirmLNVRServerAddress = true;
            }
        }

        /// <summary>
        /// Toggles the server-setting panel. Either way, the New* fields are cleared and
        /// confirmation stays disabled until new text is typed.
        /// </summary>
        private void OnChangeLNVRServerSettingWindowCommand(object payload)
        {
            NeedResetLNVRServer = false;
            ChannelManagementPresenter.CanConfirmLNVRServerAddress = false;
            ChannelManagementPresenter.CanConnectLNVRServer = true;
            if (ChannelManagementPresenter.IsChangingLNVRServer)
            {
                ChannelManagementPresenter.IsChangingLNVRServer = false;
                ClearLNVRServerSettings();
            }
            else
            {
                ChannelManagementPresenter.IsChangingLNVRServer = true;
                ClearLNVRServerSettings();
            }
        }

        private void OnLNVRServerSelectionChangedCommand(RoutedEventArgs e)
        {
            //! Meaning: there is at least one item in the list and the input text in the input text area is corresponding to one of the valid item address
            //! the password and the username will be filled up automatically when the input is legal or item is selected from the list
            if (lnvrServerConnectionInfo != null && ChannelManagementPresenter.NewLNVRServerAddress != null && !(ChannelManagementPresenter.NewLNVRServerAddress.Trim().Equals("")))
            {
                LNVRServer selectedItem = new LNVRServer();
                // The loop does not stop at a match, so the last entry with the typed address
                // supplies the credentials; matching ignores case.
                foreach (LNVRServer item in lnvrServerConnectionInfo.LNVRServerList)
                {
                    if (item.Address.Equals(ChannelManagementPresenter.NewLNVRServerAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        selectedItem = item;
                    }
                }
                if (selectedItem.Address == null)
                {
                    //! Means there is no any item in the LNVRServerList or no any valid item that identical to we were typing in the input area
                    return;
                }
                ChannelManagementPresenter.NewLNVRServerUserName = selectedItem.UserName;
                ChannelManagementPresenter.NewLNVRServerPassword = selectedItem.GetPlainPassword();
            }
        }

        /// <summary>
        /// Opens or closes the panel like OnChangeLNVRServerSettingWindowCommand, and can also
        /// abandon a connection in progress.
        /// </summary>
        private void OnCancelChangeLNVRServerCommand(object payload)
        {
            NeedResetLNVRServer = false;
            ChannelManagementPresenter.CanConfirmLNVRServerAddress = false;
            ChannelManagementPresenter.CanConnectLNVRServer = true;
            if (ChannelManagementPresenter.IsChangingLNVRServer)
            {
                ChannelManagementPresenter.IsChangingLNVRServer = false;
                ClearLNVRServerSettings();
            }
            else
            {
                ChannelManagementPresenter.IsChangingLNVRServer = true;
                ClearLNVRServerSettings();
            }
            // Reload stays disabled from RefreshChannelInfoList until its worker ends. For a
            // connect that is not a reload, clearing latestBackgroundWorker makes OnConnectingOver
            // and the error dispatch ignore that worker. This is why the progress indicator is
            // hidden and reload is re-enabled here instead.
            if (!ChannelManagementPresenter.CanReloadLNVRSeverChannelInfo && !isReloadingChannelInfo)
            {
                latestBackgroundWorker = null;
                eventAggregator.GetEvent<ConnectingEvent>().Publish(new ConnectingEventArgs(false, null));
                ChannelManagementPresenter.CanReloadLNVRSeverChannelInfo = true;
            }
        }

        /// <summary>
        /// Clearing isReloadingChannelInfo lets a successful connect started from here promote the
        /// New* values to Current* and update the history.
        /// </summary>
        private void OnConfirmChangeLNVRServerCommand(object payload)
        {
            NeedResetLNVRServer = false;
            isReloadingChannelInfo = false;
            // Enter passes NewLNVRServerAddress as the payload, so a null payload and an empty
            // address both mean there is nothing to connect to. String.Empty.Equals(null) is
            // false, so a null address with a payload reaches the else branch, which takes the
            // address from the payload.
            if (payload == null || String.Empty.Equals(ChannelManagementPresenter.NewLNVRServerAddress, StringComparison.OrdinalIgnoreCase))
            {
                NeedResetLNVRServer = true;
                ChannelManagementPresenter.CanConnectLNVRServer = false;
                ChannelManagementPresenter.IsChangingLNVRServer = true;
                ShowCriticalMessage(UILabelResource.GetValue("InvalidLNVRServerAddress"));
            }
            else
            {
                if (ChannelManagementPresenter.NewLNVRServerAddress == null)
                {
                    ChannelManagementPresenter.NewLNVRServerAddress = payload.ToString();
                }
                // No connection starts here; RefreshChannelInfoList runs only when
                // ConfirmChangingLNVRServerEvent later arrives with true.
                eventAggregator.GetEvent<ChangeLNVRServerEvent>().Publish(null);
            }
        }

        private void OnConfirmChangeLNVRServer(object payload)
        {
            // A payload that is null, false or not a bool leaves the current server and the list
            // untouched.
            bool? confirmed = payload as bool?;
            if (true.Equals(confirmed))
            {
                RefreshChannelInfoList();
            }
        }

        /// <summary>
        /// Reselects the channel that was current before the last selection change.
        /// needChangeVideoSource is cleared first so OnChannelSelectedCommand swallows the next
        /// selection change instead of validating and switching video again.
        /// </summary>
        private void OnGoToRemovedChannel(object payload)
        {
            if (removedChannel != null)
            {
                needChangeVideoSource = false;
                ChannelManagementPresenter.SetListViewSelectedItem(removedChannel);
            }
        }

        private void ConnectToInitialChannel(Int32 channelID)
        {
            ChannelManagementPresenter.SetListViewSelectedItem(channelID);
        }

        /// <summary>
        /// Stores the payload and asks for validation. The channel is republished only when
        /// ReadyToHandleReconnectCommand sees success for the Reconnect requester.
        /// </summary>
        private void OnReconnectToCurrentChannelCommand(object payload)
        {
            reconnectCommandPayload = payload;
            eventAggregator.GetEvent<RequestToValidateChannelStatus>().Publish(ChannelStatusValidationRequester.Reconnect);
        }

        private void ReadyToHandleReconnectCommand(object sender)
        {
            // Both success handlers receive every ValidateChannelStatusSuccess. This comparison
            // keeps a success for a selection change from also triggering a reconnect.
            if ((ChannelStatusValidationRequester)sender == ChannelStatusValidationRequester.Reconnect)
            {
                ChannelInfoModel channel = reconnectCommandPayload as ChannelInfoModel;
                if (channel != null)  //!No channel is selected if(null == channel)
                {
                    eventAggregator.GetEvent<ChannelSelectedEvent>().Publish(channel);
                }
            }
        }

        private void OnChannelSelectedCommand(object payload)
        {
            SelectionChangedEventArgs selection = payload as SelectionChangedEventArgs;
            // One selection change is skipped after OnGoToRemovedChannel. The flag is set back, so
            // only that single change is ignored.
            if (!needChangeVideoSource)
            {
                needChangeVideoSource = true;
                return;
            }
            if (selection != null && selection.AddedItems.Count != 0)
            {
                ChannelManagementPresenter.CanReconnectToCurrentChannel = true;
                // The previously selected channel is kept so that GoToRemovedChannelEvent can
                // restore it.
                if (selection.RemovedItems.Count != 0)
                {
                    removedChannel = (ChannelInfoModel)selection.RemovedItems[0];
                }
                ChannelInfoModel channel = (ChannelInfoModel)selection.AddedItems[0];
                currentChannelSelectedCommandPayload = channel;
                // ChannelSelectedEvent is held back until OnReadyToHandleChannelSelectedCommand
                // runs after validation succeeds.
                eventAggregator.GetEvent<RequestToValidateChannelStatus>().Publish(ChannelStatusValidationRequester.ChannelSelectionChanged);
            }
            else
            {
                // An empty AddedItems means no channel is selected, so reconnect is disabled.
                ChannelManagementPresenter.CanReconnectToCurrentChannel = false;
            }
        }

        private void OnReadyToHandleChannelSelectedCommand(object sender)
        {
            // If several selections happen before validation finishes, the channel published is
            // the one stored most recently.
            if ((ChannelStatusValidationRequester)sender == ChannelStatusValidationRequester.ChannelSelectionChanged)
            {
                ChannelInfoModel channel = currentChannelSelectedCommandPayload as ChannelInfoModel;
                eventAggregator.GetEvent<ChannelSelectedEvent>().Publish(channel);
            }
        }

        /// <summary>
        /// The reload request carries false, whereas OnValidateChannelStatusError sends true; this
        /// class does not subscribe to ReloadChannelListEvent itself.
        /// </summary>
        private void OnRefreshChannelFromLNVRCommand(object payload)
        {
            eventAggregator.GetEvent<ReloadChannelListEvent>().Publish(false);
        }

        /// <summary>
        /// A reload reuses the current server's address, user name and password, then starts the
        /// same refresh path used for connecting.
        /// </summary>
        private void OnReadyToReloadChannelList(object payload)
        {
            ClearLNVRServerSettings();
            ChannelManagementPresenter.NewLNVRServerAddress = ChannelManagementPresenter.CurrentLNVRServerAddress;
            ChannelManagementPresenter.NewLNVRServerUserName = ChannelManagementPresenter.CurrentLNVRServerUserName;
            ChannelManagementPresenter.NewLNVRServerPassword = ChannelManagementPresenter.CurrentLNVRServerPassword;
            // Marks the refresh as a reload, so OnConnectingOver leaves the Current* values and
            // the history file alone. The flag stays set until OnConfirmChangeLNVRServerCommand
            // clears it.
            isReloadingChannelInfo = true;
            ChannelManagementPresenter.DisableChannelList = false;
            RefreshChannelInfoList();
        }

        private void OnConfirmAddingRegion(object payload)
        {
            // Updates the current channel's row with the DetectArea count from
            // GetCurrentChannelMDConfig. If the current channel is not in the list, nothing
            // changes.
            int theCurrentChannelID = LNVRChannelManager.Instance.GetCurrentLNVRChannel().ChannelInfo.ChannelID;
            ChannelInfoModel currentChannel = ChannelManagementPresenter.ChannelInfoList.FirstOrDefault(x => x.ChannelID == theCurrentChannelID);
            if (currentChannel != null)
            {
                currentChannel.RegionSet = LNVRChannelManager.Instance.GetCurrentChannelMDConfig().DetectArea.Count;
            }
        }

        private void OnValidateChannelStatus(object sender)
        {
            // Shows progress and locks the list and reconnect until
            // OnValidateChannelStatusComplete unlocks them for the latest worker.
            eventAggregator.GetEvent<ConnectingEvent>().Publish(new ConnectingEventArgs(true, UILabelResource.GetValue("ProgressValidatingChannel")));

            ChannelManagementPresenter.CanReconnectToCurrentChannel = false;
            ChannelManagementPresenter.DisableChannelList = true;

            BackgroundWorker validateChannelListWorker = new BackgroundWorker();
            // Becoming the latest worker supersedes any connect or earlier validation still
            // running.
            latestBackgroundWorker = validateChannelListWorker;
            validateChannelListWorker.DoWork += (e, arg) =>
            {
                bool validateResult = false;
                try
                {
                    // A true result means the list is out of date. An exception is treated the
                    // same way, so both lead to the error path.
                    validateResult = LNVRChannelManager.Instance.IsChannelListOutOfDate();
                }
                catch (Exception)
                {
                    if (latestBackgroundWorker == validateChannelListWorker)
                    {
                        validateResult = true;
                    }
                }
                // Results go to the UI thread through the dispatcher, and only while this worker
                // is still the latest. The original requester is passed on so the success
                // subscribers can tell which request it answers.
                if (validateResult && latestBackgroundWorker == validateChannelListWorker)
                {
                    Application.Current.Dispatcher.BeginInvoke(new ValidateChannelStatusHandler(OnValidateChannelStatusError), sender);
                }
                else if (!validateResult && latestBackgroundWorker == validateChannelListWorker)
                {
                    Application.Current.Dispatcher.BeginInvoke(new ValidateChannelStatusHandler(OnValidateChannelStatusSuccess), sender);
                }
            };
            validateChannelListWorker.RunWorkerCompleted += OnValidateChannelStatusComplete;
            validateChannelListWorker.RunWorkerAsync();
        }

        private void OnValidateChannelStatusComplete(object sender, RunWorkerCompletedEventArgs arg)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Only the latest worker ends the validation state. A newer worker started meanwhile
            // keeps its own progress display and list lock.
            if (latestBackgroundWorker == worker)
            {
                latestBackgroundWorker = null;
                eventAggregator.GetEvent<ConnectingEvent>().Publish(new ConnectingEventArgs(false, UILabelResource.GetValue("ProgressValidatingChannel")));
                ChannelManagementPresenter.CanReconnectToCurrentChannel = true;
                ChannelManagementPresenter.DisableChannelList = false;
            }
        }

        /// <summary>
        /// Rebroadcasts success with the requester, so OnReadyToHandleChannelSelectedCommand or
        /// ReadyToHandleReconnectCommand can continue.
        /// </summary>
        private void OnValidateChannelStatusSuccess(object sender)
        {
            eventAggregator.GetEvent<ValidateChannelStatusSuccess>().Publish(sender);
        }

        /// <summary>
        /// On failure the list is unlocked, the user is warned, and a reload with the current
        /// server credentials is requested; the pending selection or reconnect is not carried out.
        /// </summary>
        private void OnValidateChannelStatusError(object payload)
        {
            ChannelManagementPresenter.CanReconnectToCurrentChannel = true;
            ChannelManagementPresenter.DisableChannelList = false;
            eventAggregator.GetEvent<ValidateChannelStatusError>().Publish(null);
            ShowCriticalMessage(UILabelResource.GetValue("WarningDialogValidateChannelFailed"));
            eventAggregator.GetEvent<ReloadChannelListEvent>().Publish(true);
        }

        /// <summary>
        /// Refreshes the channel info list for LNVR server.
        /// </summary>
        private void RefreshChannelInfoList()
        {
            // needRefreshChannelInfo starts true for every attempt, and only OnConnectingError
            // clears it; OnConnectingOver checks it to decide whether to fill the list.
            needRefreshChannelInfo = true;
            ChannelManagementPresenter.CanConfirmLNVRServerAddress = false;
            ChannelManagementPresenter.CanReloadLNVRSeverChannelInfo = false;
            eventAggregator.GetEvent<ConnectingEvent>().Publish(new ConnectingEventArgs(true, UILabelResource.GetValue("ConnectingLNVRServer") + ChannelManagementPresenter.NewLNVRServerAddress));
            // The list is emptied before connecting, so a failed attempt leaves it empty.
            ChannelManagementPresenter.IntializeChannelInfoList(new List<ChannelInfoModel>());

            BackgroundWorker worker = new BackgroundWorker();
            latestBackgroundWorker = worker;

            worker.DoWork += (e, arg) =>
            {
                try
                {
                    // A null or empty new address, as left by ClearLNVRServerSettings, falls back
                    // to the current server. These presenter values are read on the worker thread.
                    if (ChannelManagementPresenter.NewLNVRServerAddress == null || ChannelManagementPresenter.NewLNVRServerAddress.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
                    {
                        LNVRChannelManager.Instance.RefreshLNVRChannelList(ChannelManagementPresenter.CurrentLNVRServerAddress, string.Empty, ChannelManagementPresenter.CurrentLNVRServerUserName, ChannelManagementPresenter.CurrentLNVRServerPassword);
                    }
                    else
                    {
                        LNVRChannelManager.Instance.RefreshLNVRChannelList(ChannelManagementPresenter.NewLNVRServerAddress, string.Empty, ChannelManagementPresenter.NewLNVRServerUserName, ChannelManagementPresenter.NewLNVRServerPassword);
                    }
                }
                catch (Exception ex)
                {
                    // Only the latest worker reports an error; an abandoned one fails silently.
                    if (latestBackgroundWorker == worker)
                    {
                        // Queued on the dispatcher from inside DoWork, this is ahead of the
                        // RunWorkerCompleted call. needRefreshChannelInfo is therefore already
                        // false when OnConnectingOver checks it.
                        Application.Current.Dispatcher.BeginInvoke(new ConnectingErrorHandler(this.OnConnectingError), ex);
                    }
                }
            };
            worker.RunWorkerCompleted += OnConnectingOver;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The exception message is both logged and shown. The panel stays open in changing mode,
        /// so the user can correct the address and confirm again.
        /// </summary>
        private void OnConnectingError(System.Exception e)
        {
            needRefreshChannelInfo = false;
            BririTorLogger.Log(e.Message, System.Diagnostics.TraceEventType.Error);
            ChannelManagementPresenter.CanConfirmLNVRServerAddress = true;
            ChannelManagementPresenter.CanReloadLNVRSeverChannelInfo = true;
            ChannelManagementPresenter.CanConnectLNVRServer = false;
            ChannelManagementPresenter.IsChangingLNVRServer = true;
            ShowCriticalMessage(e.Message);
        }

        /// <summary>
        /// Runs when any connect worker finishes, whether it succeeded or failed. A worker that is
        /// no longer the latest, such as one abandoned by cancel, changes nothing.
        /// </summary>
        private void OnConnectingOver(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (latestBackgroundWorker == worker)
            {
                ChannelManagementPresenter.CanConfirmLNVRServerAddress = true;
                ChannelManagementPresenter.CanReloadLNVRSeverChannelInfo = true;
                eventAggregator.GetEvent<ConnectingEvent>().Publish(new ConnectingEventArgs(false, null));
                // Skipped after a failure, which leaves the list empty.
                if (needRefreshChannelInfo)
                {
                    ChannelManagementPresenter.CanConnectLNVRServer = true;
                    ChannelManagementPresenter.IsChangingLNVRServer = false;
                    List<ChannelInfoModel> channelList = new List<ChannelInfoModel>();

                    // Copies each channel's info into a new ChannelInfoModel row instead of
                    // handing the manager's objects to the presenter.
                    foreach (var channel in LNVRChannelManager.Instance.ChannelList)
                    {
                        ChannelInfoModel info = new ChannelInfoModel();
                        info.ChannelID = channel.ChannelInfo.ChannelID;
                        info.InputNumber = channel.ChannelInfo.InputNumber;
                        info.ChannelType = channel.ChannelInfo.ChannelType;
                        info.RegionSet = channel.ChannelInfo.RegionSet;
                        info.ChannelXML = channel.ChannelInfo.ChannelXML;
                        channelList.Add(info);
                    }

                    ChannelManagementPresenter.IntializeChannelInfoList(channelList);
                    // Selects SelectedChannelID, which stays 0 unless Initialize or the public
                    // setter changed it.
                    ConnectToInitialChannel(this.SelectedChannelID);
                    ChannelManagementPresenter.CanConnectLNVRServer = true;

                    // For a new connection, the New* values become Current*. The history file is
                    // updated when the address is non-empty, and the server list is reloaded from
                    // that file.
                    if (!isReloadingChannelInfo)
                    {
                        ChannelManagementPresenter.CurrentLNVRServerAddress = ChannelManagementPresenter.NewLNVRServerAddress;
                        ChannelManagementPresenter.CurrentLNVRServerUserName = ChannelManagementPresenter.NewLNVRServerUserName;
                        ChannelManagementPresenter.CurrentLNVRServerPassword = ChannelManagementPresenter.NewLNVRServerPassword;
                        if (ChannelManagementPresenter.CurrentLNVRServerAddress != null && !String.Empty.Equals(ChannelManagementPresenter.CurrentLNVRServerAddress, StringComparison.OrdinalIgnoreCase))
                        {
                            UpdateLNVRServerConnectionInfo();
                        }
                        // Re-reading the file also makes the entry with the latest LastUpdated
                        // current, which is the one just saved when UpdateLNVRServerConnectionInfo
                        // ran.
                        RefreshLNVRServerList();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the history file, or creates it when absent. Its addresses go to the presenter,
        /// and the most recently used entry becomes the current server.
        /// </summary>
        private void RefreshLNVRServerList()
        {
            string lnvrServerConnectionInfoFileName = string.Empty;
            try
            {
                // A missing setting makes ToString throw on null, and the catch falls back to the
                // default file name.
                lnvrServerConnectionInfoFileName = ConfigurationManager.AppSettings["LNVRServerConnectionInfoFileName"].ToString();
            }
            catch
            {
                lnvrServerConnectionInfoFileName = DefaultLNVRServerConnectionInfoFileName;
            }

            applicationDataPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), applicationDataPath);

            // build the full path of the file, create a directory if necessary
            if (!Directory.Exists(applicationDataPath))
            {
                Directory.CreateDirectory(applicationDataPath);
            }

            // Plain concatenation works because applicationDataPath ends with a backslash.
            lnvrServerConnectionInfoFileName = applicationDataPath + lnvrServerConnectionInfoFileName;

            if (File.Exists(lnvrServerConnectionInfoFileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LNVRServerConnectionInfo));
                FileStream file = null;
                try
                {
                    file = new FileStream(lnvrServerConnectionInfoFileName, System.IO.FileMode.Open);
                    if (file == null)
                    {
                        return;
                    }
                    // An empty file is left as is, and lnvrServerConnectionInfo keeps its previous
                    // value.
                    if (file.Length == 0)
                    {
                        file.Close();
                        return;
                    }
                    lnvrServerConnectionInfo = (LNVRServerConnectionInfo)serializer.Deserialize(file);
                    // A file whose list is empty changes nothing in the presenter.
                    if (lnvrServerConnectionInfo != null && lnvrServerConnectionInfo.LNVRServerList.Count != 0)
                    {
                        List<String> listToChannelManagement = new List<string>();
                        foreach (LNVRServer item in lnvrServerConnectionInfo.LNVRServerList)
                        {
                            listToChannelManagement.Add(new string(item.Address.ToCharArray()));//! make a copy
                        }
                        ChannelManagementPresenter.IntializeLNVRServerList(listToChannelManagement);
                        // OrderBy followed by Last picks the newest LastUpdated; for example,
                        // entries stamped 09:00 and 10:30 make the 10:30 server current.
                        LNVRServer latestServer = lnvrServerConnectionInfo.LNVRServerList.OrderBy(item => item.LastUpdated).Last();
                        ChannelManagementPresenter.CurrentLNVRServerAddress = latestServer.Address;
                        ChannelManagementPresenter.CurrentLNVRServerUserName = latestServer.UserName;
                        ChannelManagementPresenter.CurrentLNVRServerPassword = latestServer.GetPlainPassword();
                    }
                    file.Close();
                }
                catch (Exception ex)
                {
                    // Read and parse failures are logged and swallowed, and the presenter keeps
                    // whatever it had.
                    if (file != null)
                    {
                        file.Close();
                    }
                    BririTorLogger.Log(ex.Message, System.Diagnostics.TraceEventType.Error);
                }
            }
            else
            {
                FileStream file = null;
                try
                {

                    XmlSerializer serializer = new XmlSerializer(typeof(LNVRServerConnectionInfo));
                    // With no history file yet, one is created that holds the current server, or
                    // an empty list while no server is current, since entries are matched by address.
                    file = File.Open(lnvrServerConnectionInfoFileName, System.IO.FileMode.Create);
                    lnvrServerConnectionInfo = new LNVRServerConnectionInfo();
                    lnvrServerConnectionInfo.LNVRServerList = new List<LNVRServer>();
                    if (ChannelManagementPresenter.CurrentLNVRServerAddress != null)
                    {
                        LNVRServer lnvrServer = new LNVRServer();
                        lnvrServer.Address = ChannelManagementPresenter.CurrentLNVRServerAddress;
                        lnvrServer.UserName = ChannelManagementPresenter.CurrentLNVRServerUserName;
                        lnvrServer.SetPlainPassword(ChannelManagementPresenter.CurrentLNVRServerPassword);
                        lnvrServer.LastUpdated = System.DateTime.Now;
                        lnvrServerConnectionInfo.LNVRServerList.Add(lnvrServer);
                    }
                    // Writing the file now means later calls take the read branch.
                    serializer.Serialize(file, lnvrServerConnectionInfo);
                    file.Close();
                }
                catch (Exception ex)
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                    BririTorLogger.Log(ex.Message, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Adds or updates the Current* server in the history, trims the history to
        /// lnvrServerHistoryCount and rewrites the whole file.
        /// </summary>
        private void UpdateLNVRServerConnectionInfo()
        {
            string lnvrServerConnectionInfoFileName;
            if (lnvrServerConnectionInfo != null && lnvrServerConnectionInfo.LNVRServerList.Count != 0)
            {
                // Addresses match ignoring case, so a differently cased address updates the
                // existing entry; only the first match is changed.
                var result = from item in lnvrServerConnectionInfo.LNVRServerList
                             where item.Address.Equals(ChannelManagementPresenter.CurrentLNVRServerAddress, StringComparison.OrdinalIgnoreCase)
                             select item;
                if (result.Count() != 0)
                {
                    LNVRServer resultToBeUpdated = result.First();
                    resultToBeUpdated.UserName = ChannelManagementPresenter.CurrentLNVRServerUserName;
                    resultToBeUpdated.SetPlainPassword(ChannelManagementPresenter.CurrentLNVRServerPassword);
                    resultToBeUpdated.LastUpdated = System.DateTime.Now;
                }
                else
                {
                    LNVRServer newResult = new LNVRServer();
                    newResult.Address = ChannelManagementPresenter.CurrentLNVRServerAddress;
                    newResult.UserName = ChannelManagementPresenter.CurrentLNVRServerUserName;
                    newResult.SetPlainPassword(ChannelManagementPresenter.CurrentLNVRServerPassword);
                    newResult.LastUpdated = System.DateTime.Now;
                    lnvrServerConnectionInfo.LNVRServerList.Add(newResult);
                }
                // At most one entry, the oldest by LastUpdated, is removed per call. With a limit
                // of 5 and five stored servers, adding a sixth gives 6 > 5, and the oldest one is
                // dropped.
                if (lnvrServerConnectionInfo.LNVRServerList.Count > lnvrServerHistoryCount)
                {
                    LNVRServer lnvrServer = lnvrServerConnectionInfo.LNVRServerList.OrderBy(item => item.LastUpdated).First();
                    lnvrServerConnectionInfo.LNVRServerList.Remove(lnvrServer);
                }
            }
            else
            {
                // With no history loaded, or an empty list, the history restarts with just this
                // server and no trimming.
                lnvrServerConnectionInfo = new LNVRServerConnectionInfo();
                lnvrServerConnectionInfo.LNVRServerList = new List<LNVRServer>();
                LNVRServer result = new LNVRServer();
                result.Address = ChannelManagementPresenter.CurrentLNVRServerAddress;
                result.UserName = ChannelManagementPresenter.CurrentLNVRServerUserName;
                result.SetPlainPassword(ChannelManagementPresenter.CurrentLNVRServerPassword);
                result.LastUpdated = System.DateTime.Now;
                lnvrServerConnectionInfo.LNVRServerList.Add(result);
            }

            lnvrServerConnectionInfoFileName = string.Empty;
            try
            {
                lnvrServerConnectionInfoFileName = ConfigurationManager.AppSettings["LNVRServerConnectionInfoFileName"].ToString();
            }
            catch
            {
                lnvrServerConnectionInfoFileName = DefaultLNVRServerConnectionInfoFileName;
            }

            applicationDataPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), applicationDataPath);

            // build the full path of the file, create a directory if necessary
            if (!Directory.Exists(applicationDataPath))
            {
                Directory.CreateDirectory(applicationDataPath);
            }
            
            lnvrServerConnectionInfoFileName = applicationDataPath + lnvrServerConnectionInfoFileName;

            FileStream serializationFile = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LNVRServerConnectionInfo));
                // Truncate empties an existing file and Create makes a new one, so either way the
                // serializer writes a complete new document.
                if (File.Exists(lnvrServerConnectionInfoFileName))
                {
                    serializationFile = File.Open(lnvrServerConnectionInfoFileName, System.IO.FileMode.Truncate);
                }
                else
                {
                    serializationFile = File.Open(lnvrServerConnectionInfoFileName, System.IO.FileMode.Create);
                }
                serializer.Serialize(serializationFile, lnvrServerConnectionInfo);
                serializationFile.Close();
            }
            catch (Exception ex)
            {
                // Write failures are only logged; the in-memory history keeps the update.
                if (serializationFile != null)
                {
                    serializationFile.Close();
                }
                BririTorLogger.Log(ex.Message, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Shows the critical message.
        /// </summary>
        /// <param name="criticalMessage">The critical message.</param>
        /// <returns></returns>
        private bool? ShowCriticalMessage(string criticalMessage)
        {
            // Video is paused around the modal dialog and resumed once ShowMessageDialog returns.
            // The dialog result is returned, though the callers shown ignore it.
            MessageDialog errorMessageDialog = new MessageDialog(criticalMessage, MessageIcon.Error, MessageButton.OK);
            eventAggregator.GetEvent<PauseVideoEvent>().Publish(null);
            bool? result = errorMessageDialog.ShowMessageDialog();
            eventAggregator.GetEvent<ResumeVideoEvent>().Publish(null);
            return result;
        }

        /// <summary>
        /// Clears the LNVR server settings.
        /// </summary>
        private void ClearLNVRServerSettings()
        {
            // Empty strings, not null, matter here. OnConfirmChangeLNVRServerCommand rejects an
            // empty address outright, and RefreshChannelInfoList treats an empty address as a
            // reason to use the Current* server.
            ChannelManagementPresenter.NewLNVRServerAddress = String.Empty;
            ChannelManagementPresenter.NewLNVRServerUserName = String.Empty;
            ChannelManagementPresenter.NewLNVRServerPassword = String.Empty;
        }
    }
}
