// Stand-in for the maker's framework class Lanlavik.Windows.DialogBox: message boxes of the client. A text that is a
// resource key is shown through ApplicationResources (format arguments applied); shown with the WPF MessageBox.
using System.Windows;

namespace Lanlavik.Windows
{
    public static class DialogBox
    {
        public static MessageBoxResult ShowInformation(string message)
        {
            return ShowInformation(message, null);
        }

        public static MessageBoxResult ShowInformation(string message, params object[] args)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message, args), string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowMessage(string message)
        {
            return ShowMessage(message, MessageBoxButton.OK);
        }

        public static MessageBoxResult ShowMessage(string message, MessageBoxButton buttons)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons);
        }

        /// <summary>Shows the message, a resource key or a text, with its format arguments.</summary>
        public static MessageBoxResult ShowMessage(string message, MessageBoxButton buttons, params object[] args)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message, args), string.Empty, buttons);
        }

        /// <summary>Shows the information (a resource key or a text) with the buttons given.</summary>
        public static MessageBoxResult ShowInformation(string message, MessageBoxButton buttons)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Information);
        }

        /// <summary>Shows the error (a resource key or a text) with the buttons given.</summary>
        public static MessageBoxResult Error(string message, MessageBoxButton buttons)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Error);
        }

        public static MessageBoxResult Error(string message)
        {
            return Error(message, MessageBoxButton.OK);
        }

        /// <summary>Asks to confirm (OK or Cancel) the message, a resource key or a text, with its format arguments.</summary>
        public static MessageBoxResult Confirm(string message, params object[] args)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message, args), string.Empty, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>Warns that something will be deleted and asks to go on (Yes or No).</summary>
        public static MessageBoxResult ShowDeletingWarning(string message)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        /// <summary>Warns that the changes will be dropped and asks to go on (Yes or No); without a message, the framework's own.</summary>
        public static MessageBoxResult ShowCancelingWarning(string message = null)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message ?? "Lanlavik.Windows.DialogBox.CancelingWarning"), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public static MessageBoxResult Warning(string message)
        {
            return Warning(message, MessageBoxButton.OK);
        }

        /// <summary>Warns with the message (a resource key or a text) and the buttons asked for.</summary>
        public static MessageBoxResult Warning(string message, MessageBoxButton buttons)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Warning);
        }

        /// <summary>Warns with the message (a resource key or a text), the buttons asked for and the one chosen at first.</summary>
        public static MessageBoxResult Warning(string message, MessageBoxButton buttons, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Warning, defaultResult);
        }
    }
}
