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

        public static MessageBoxResult ShowInformation(string message, object[] args)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message, args), string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowMessage(string message, MessageBoxButton buttons)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons);
        }

        public static MessageBoxResult Error(string message)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static MessageBoxResult Warning(string message)
        {
            return MessageBox.Show(ApplicationResources.Instance.GetString(message), string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
