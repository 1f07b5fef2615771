// Stand-in for the maker's framework class DialogBoxService: the message boxes the screens show (information,
// message with buttons, warning, confirmation); each hands on to DialogBox.
using System.Globalization;
using System.Windows;

namespace Lanlavik.Windows
{
    public static class DialogBoxService
    {
        public static MessageBoxResult ShowInformation(string message) => DialogBox.ShowInformation(message);

        public static MessageBoxResult ShowInformation(string message, MessageBoxButton buttons) => DialogBox.ShowMessage(message, buttons);

        public static MessageBoxResult ShowMessage(string message, MessageBoxButton buttons) => DialogBox.ShowMessage(message, buttons);

        public static MessageBoxResult Warning(string message) => DialogBox.Warning(message);

        public static MessageBoxResult Warning(string message, MessageBoxButton buttons) => DialogBox.ShowMessage(message, buttons);

        /// <summary>A warning whose text takes the arguments given (its {0}, {1}... places).</summary>
        public static MessageBoxResult Warning(string message, MessageBoxButton buttons, params object[] args)
        {
            string text = message == null || args == null || args.Length == 0
                ? message
                : string.Format(CultureInfo.CurrentCulture, message, args);
            return DialogBox.ShowMessage(text, buttons);
        }

        public static MessageBoxResult Confirm(string message, params object[] args) => DialogBox.Confirm(message, args);
    }
}
