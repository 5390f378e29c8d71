/*
 * Shows a modal message box whose icon and buttons come from enums that mirror the WPF values, and
 * reports whether the user accepted it.
 */
using System.Windows;

namespace BririTor.Common.UserControls
{
    public enum MessageIcon
    {
        Error = MessageBoxImage.Error
    }

    public enum MessageButton
    {
        OK = MessageBoxButton.OK
    }

    /// <summary>
    /// A modal message box.
    /// </summary>
    public class MessageDialog
    {
        private readonly string message;
        private readonly MessageIcon icon;
        private readonly MessageButton button;

        public MessageDialog(string message, MessageIcon icon, MessageButton button)
        {
            this.message = message;
            this.icon = icon;
            this.button = button;
        }

        /// <summary>
        /// True when the user answered OK or Yes.
        /// </summary>
        public bool? ShowMessageDialog()
        {
            // The casts hold because each enum member carries the matching WPF value; the caption
            // is left empty.
            MessageBoxResult result = MessageBox.Show(message, string.Empty, (MessageBoxButton)button, (MessageBoxImage)icon);
            // Every other answer gives false, and despite the nullable return type the result is
            // never null.
            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }
    }
}
