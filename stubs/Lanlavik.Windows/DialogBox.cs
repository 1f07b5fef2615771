// Stand-in for the maker's framework class Lanlavik.Windows.DialogBox: message boxes of the client. A text that is a
// resource key is shown through ApplicationResources (format arguments applied); shown with the WPF MessageBox, or, with
// buttons described by the screen, in a small window of those buttons. In trace mode (the load tests) no box is shown:
// each is recorded in the trace with the answer set there, which it gives.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Host;

namespace Lanlavik.Windows
{
    public static class DialogBox
    {
        /// <summary>The message boxes as a service (handed to the checks that show them).</summary>
        public static IDialogBoxService DialogBoxService { get; } = new MessageBoxService();

        /// <summary>
        /// Shows the message (a resource key or a text) with the buttons described, in their order, and gives the result of
        /// the button clicked (Yes, No, OK/AcceptButton, AlternateButton, Cancel, Close); the default result when the box
        /// is closed without a button or by one that gives no result of its own.
        /// </summary>
        public static DialogResult ShowMessage(string message, IList<DialogButtonDescription> buttons, DialogResult defaultResult = DialogResult.None)
        {
            if (IsTraceModeEnabled)
            {
                Trace.Events.Add(new DialogBoxEvent(ApplicationResources.Instance.GetString(message), Trace.CurrentAnswer));
                return System.Enum.TryParse(Trace.CurrentAnswer.ToString(), out DialogResult answer) ? answer : defaultResult;
            }
            var result = defaultResult;
            var window = new Window { Title = string.Empty, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize };
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (DialogButtonDescription description in buttons)
            {
                var content = new StackPanel { Orientation = Orientation.Horizontal };
                if (description.Icon != null)
                    content.Children.Add(new Image { Source = description.Icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
                content.Children.Add(new ContentPresenter { Content = description.Content });
                var button = new Button { Content = content, Margin = new Thickness(4), MinWidth = 80, IsDefault = description.IsDefault, IsCancel = description.IsCancel };
                DialogResult clicked = ResultOf(description.Button, defaultResult);
                button.Click += (sender, e) =>
                {
                    result = clicked;
                    window.Close();
                };
                buttonPanel.Children.Add(button);
            }
            var layout = new DockPanel();
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            layout.Children.Add(buttonPanel);
            layout.Children.Add(new TextBlock { Text = ApplicationResources.Instance.GetString(message), Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap, MaxWidth = 600 });
            window.Content = layout;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
                window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
            return result;
        }

        /// <summary>Whether the trace mode is on.</summary>
        public static bool IsTraceModeEnabled { get; private set; }

        /// <summary>The trace of the boxes asked for since the trace mode was last turned on (kept after it is turned off).</summary>
        public static DialogBoxTrace Trace { get; private set; } = new DialogBoxTrace();

        /// <summary>Turns the trace mode on, with a new trace: no box is shown; each is recorded and given the trace's answer.</summary>
        public static void EnableTraceMode()
        {
            Trace = new DialogBoxTrace();
            IsTraceModeEnabled = true;
        }

        /// <summary>Turns the trace mode off: the boxes are shown again.</summary>
        public static void DisableTraceMode()
        {
            IsTraceModeEnabled = false;
        }

        /// <summary>Shows the box, or in trace mode records it and gives the trace's answer.</summary>
        private static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            if (!IsTraceModeEnabled)
                return MessageBox.Show(text, caption, buttons, image, defaultResult);
            Trace.Events.Add(new DialogBoxEvent(text, Trace.CurrentAnswer));
            return Trace.CurrentAnswer;
        }

        private static DialogResult ResultOf(DialogHostFlags button, DialogResult defaultResult)
        {
            switch (button)
            {
                case DialogHostFlags.OK: return DialogResult.OK;
                case DialogHostFlags.Yes: return DialogResult.Yes;
                case DialogHostFlags.No: return DialogResult.No;
                case DialogHostFlags.Cancel: return DialogResult.Cancel;
                case DialogHostFlags.Close: return DialogResult.Close;
                case DialogHostFlags.AlternateButton: return DialogResult.AlternateButton;
                default: return defaultResult;
            }
        }

        /// <summary>The service of the message boxes: each hands on to DialogBox.</summary>
        private sealed class MessageBoxService : IDialogBoxService
        {
            public MessageBoxResult Warning(string message) => DialogBox.Warning(message);

            public MessageBoxResult Error(string message) => DialogBox.Error(message);
        }

        public static MessageBoxResult ShowInformation(string message)
        {
            return ShowInformation(message, null);
        }

        public static MessageBoxResult ShowInformation(string message, params object[] args)
        {
            return Show(ApplicationResources.Instance.GetString(message, args), string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowMessage(string message)
        {
            return ShowMessage(message, MessageBoxButton.OK);
        }

        public static MessageBoxResult ShowMessage(string message, MessageBoxButton buttons)
        {
            return Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons);
        }

        /// <summary>Shows the message, a resource key or a text, with its format arguments.</summary>
        public static MessageBoxResult ShowMessage(string message, MessageBoxButton buttons, params object[] args)
        {
            return Show(ApplicationResources.Instance.GetString(message, args), string.Empty, buttons);
        }

        /// <summary>Shows the information (a resource key or a text) with the buttons given.</summary>
        public static MessageBoxResult ShowInformation(string message, MessageBoxButton buttons)
        {
            return Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Information);
        }

        /// <summary>Shows the error (a resource key or a text) with the buttons given.</summary>
        public static MessageBoxResult Error(string message, MessageBoxButton buttons)
        {
            return Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Error);
        }

        public static MessageBoxResult Error(string message)
        {
            return Error(message, MessageBoxButton.OK);
        }

        /// <summary>Asks to confirm (OK or Cancel) the message, a resource key or a text, with its format arguments.</summary>
        public static MessageBoxResult Confirm(string message, params object[] args)
        {
            return Show(ApplicationResources.Instance.GetString(message, args), string.Empty, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        /// <summary>Warns that something will be deleted and asks to go on (Yes or No).</summary>
        public static MessageBoxResult ShowDeletingWarning(string message)
        {
            return Show(ApplicationResources.Instance.GetString(message), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        /// <summary>Warns that the changes will be dropped and asks to go on (Yes or No); without a message, the framework's own.</summary>
        public static MessageBoxResult ShowCancelingWarning(string message = null)
        {
            return Show(ApplicationResources.Instance.GetString(message ?? "Lanlavik.Windows.DialogBox.CancelingWarning"), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        public static MessageBoxResult Warning(string message)
        {
            return Warning(message, MessageBoxButton.OK);
        }

        /// <summary>Warns with the message (a resource key or a text) and the buttons asked for.</summary>
        public static MessageBoxResult Warning(string message, MessageBoxButton buttons)
        {
            return Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Warning);
        }

        /// <summary>Warns with the message (a resource key or a text), the buttons asked for and the one chosen at first.</summary>
        public static MessageBoxResult Warning(string message, MessageBoxButton buttons, MessageBoxResult defaultResult)
        {
            return Show(ApplicationResources.Instance.GetString(message), string.Empty, buttons, MessageBoxImage.Warning, defaultResult);
        }
    }
}
