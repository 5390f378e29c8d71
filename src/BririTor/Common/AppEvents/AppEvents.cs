using System.Windows.Input;
using BririTor.Common.ViewModel;
using Microsoft.Practices.Prism.Events;

namespace BririTor.Common.AppEvents
{
    /// <summary>
    /// Published by the Shell once the module is initialized.
    /// </summary>
    public class InitializeChannelManagementModuleEvent : CompositePresentationEvent<object> { }

    /// <summary>
    /// The Shell window's KeyDown.
    /// </summary>
    public class KeyboardKeyDownEvent : CompositePresentationEvent<KeyEventArgs> { }

    /// <summary>
    /// A new server address was confirmed; the Shell answers with ConfirmChangingLNVRServerEvent.
    /// </summary>
    public class ChangeLNVRServerEvent : CompositePresentationEvent<object> { }

    /// <summary>
    /// The payload is a bool: true lets the controller connect to the new server.
    /// </summary>
    public class ConfirmChangingLNVRServerEvent : CompositePresentationEvent<object> { }

    /// <summary>
    /// Asks for the channel list to be reloaded; the Shell answers with
    /// ReadyToReloadChannelListEvent.
    /// </summary>
    public class ReloadChannelListEvent : CompositePresentationEvent<bool> { }

    public class ReadyToReloadChannelListEvent : CompositePresentationEvent<object> { }

    /// <summary>
    /// The payload is the ChannelStatusValidationRequester that asks.
    /// </summary>
    public class RequestToValidateChannelStatus : CompositePresentationEvent<object> { }

    public class ValidateChannelStatusSuccess : CompositePresentationEvent<object> { }

    public class ValidateChannelStatusError : CompositePresentationEvent<object> { }

    /// <summary>
    /// The channel whose video is to be shown.
    /// </summary>
    public class ChannelSelectedEvent : CompositePresentationEvent<ChannelInfoModel> { }

    public class ConnectingEvent : CompositePresentationEvent<ConnectingEventArgs> { }

    public class PauseVideoEvent : CompositePresentationEvent<object> { }

    public class ResumeVideoEvent : CompositePresentationEvent<object> { }

    public class GoToRemovedChannelEvent : CompositePresentationEvent<object> { }

    public class StartAddingRegionEvent : CompositePresentationEvent<object> { }

    public class ConfirmAddingRegionEvent : CompositePresentationEvent<object> { }

    public class CancelAddingRegionEvent : CompositePresentationEvent<object> { }

    public enum ChannelStatusValidationRequester
    {
        ChannelSelectionChanged,
        Reconnect
    }

    /// <summary>
    /// Whether a connection or check is under way, and the text to show while it is.
    /// </summary>
    public class ConnectingEventArgs
    {
        public ConnectingEventArgs(bool isConnecting, string message)
        {
            IsConnecting = isConnecting;
            Message = message;
        }

        public bool IsConnecting { get; private set; }

        public string Message { get; private set; }
    }
}
