// Stand-in for the maker's framework class Lanlavik.Windows.Host.DialogHost: the window a form is shown in as a dialog:
// the form above, its buttons below (the standard ones asked for, then those the form describes). A click asks the form
// (DialogButtonClick); a result other than None closes the dialog with it, once the form agrees to close.
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.Windows.Host
{
    public class DialogHost : Window
    {
        private readonly UIForm _form;

        public DialogHost(UIForm form, DialogHostButton buttons)
        {
            _form = form;
            Title = form.Title;
            Activated += (sender, e) => _form.RaiseActivated();
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            AddButton(buttonPanel, buttons, DialogHostButton.OK, DialogHostFlags.OK, "OK", Lanlavik.Windows.DialogResult.OK);
            AddButton(buttonPanel, buttons, DialogHostButton.Yes, DialogHostFlags.Yes, "Yes", Lanlavik.Windows.DialogResult.Yes);
            AddButton(buttonPanel, buttons, DialogHostButton.No, DialogHostFlags.No, "No", Lanlavik.Windows.DialogResult.No);
            AddButton(buttonPanel, buttons, DialogHostButton.Apply, DialogHostFlags.Apply, "Apply", Lanlavik.Windows.DialogResult.None);
            AddButton(buttonPanel, buttons, DialogHostButton.Cancel, DialogHostFlags.Cancel, "Cancel", Lanlavik.Windows.DialogResult.Cancel);
            AddButton(buttonPanel, buttons, DialogHostButton.Close, DialogHostFlags.Close, "Close", Lanlavik.Windows.DialogResult.Close);
            foreach (DialogButtonDescription description in form.SpecificButtonDescriptions)
            {
                Lanlavik.Windows.DialogResult result = description.WindowDialogResult == null ? Lanlavik.Windows.DialogResult.None
                    : description.WindowDialogResult.Value ? Lanlavik.Windows.DialogResult.OK : Lanlavik.Windows.DialogResult.Cancel;
                Button button = MakeButton(description.Button, description.Content, result);
                button.IsCancel = description.IsCancel;
                button.IsDefault = description.IsDefault;
                buttonPanel.Children.Add(button);
            }
            if ((buttons & DialogHostButton.Halftone) != 0)
                buttonPanel.Opacity = 0.5;
            var layout = new DockPanel();
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            layout.Children.Add(buttonPanel);
            layout.Children.Add(form);
            Content = layout;
            Closing += (sender, e) =>
            {
                if (!_form.RaiseClosing())
                    e.Cancel = true;
            };
            Closed += (sender, e) => _form.RaiseClosed();
        }

        /// <summary>The result the dialog was closed with.</summary>
        public Lanlavik.Windows.DialogResult Result { get; private set; }

        /// <summary>Closes the dialog with the result (when the form agrees to close).</summary>
        public void CloseWith(Lanlavik.Windows.DialogResult result)
        {
            Result = result;
            Close();
        }

        private void AddButton(Panel panel, DialogHostButton asked, DialogHostButton button, DialogHostFlags action, string text, Lanlavik.Windows.DialogResult result)
        {
            if ((asked & button) == button && button != DialogHostButton.None)
                panel.Children.Add(MakeButton(action, text, result));
        }

        private Button MakeButton(DialogHostFlags action, object content, Lanlavik.Windows.DialogResult result)
        {
            var button = new Button { Content = content, Margin = new Thickness(4), MinWidth = 80 };
            button.IsEnabled = _form.CanExecuteButton(action);
            button.Click += (sender, e) =>
            {
                var args = new DialogHostButtonClickEventArgs(action, result);
                _form.RaiseDialogButtonClick(args);
                if (args.DialogResult != Lanlavik.Windows.DialogResult.None)
                    CloseWith(args.DialogResult);
            };
            return button;
        }
    }
}
