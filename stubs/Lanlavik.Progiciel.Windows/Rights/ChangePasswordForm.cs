// Stand-in for the maker's framework form Lanlavik.Windows.Rights.ChangePasswordForm: a user's login (editable when the
// parameters allow it) and a new password typed twice. OK with two equal passwords gives the user that password (and
// login) in the user directory; otherwise, or when the directory refuses, the form stays open with the reason.
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Host;

namespace Lanlavik.Windows.Rights
{
    public class ChangePasswordForm : UIForm
    {
        private readonly ChangePasswordParams _params;
        private readonly TextBox _login = new TextBox { MinWidth = 200 };
        private readonly PasswordBox _password = new PasswordBox { MinWidth = 200 };
        private readonly PasswordBox _confirmation = new PasswordBox { MinWidth = 200 };

        public ChangePasswordForm(ChangePasswordParams changePasswordParams)
        {
            _params = changePasswordParams;
            _login.Text = changePasswordParams.CurrentUser.Login;
            _login.IsReadOnly = !changePasswordParams.IsUserLoginEditable;
            var panel = new StackPanel { Margin = new System.Windows.Thickness(8) };
            panel.Children.Add(new Label { Content = "Login" });
            panel.Children.Add(_login);
            panel.Children.Add(new Label { Content = "Password" });
            panel.Children.Add(_password);
            panel.Children.Add(new Label { Content = "Confirmation" });
            panel.Children.Add(_confirmation);
            Content = panel;
            DialogButtonClick += OnDialogButtonClick;
        }

        private void OnDialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
        {
            if (e.DialogResult != DialogResult.OK)
                return;
            string message = null;
            if (string.IsNullOrEmpty(_password.Password) || _password.Password != _confirmation.Password)
            {
                message = "The two passwords differ.";
            }
            else
            {
                BusinessResult businessResult;
                if (_login.Text != _params.CurrentUser.Login)
                {
                    _params.CurrentUser.Login = _login.Text;
                    UserDirectoryManager.DirectoryService.UpdateUser(_params.CurrentUser, out businessResult);
                    if (businessResult.HasViolations())
                        message = businessResult.Violations[0].Message;
                }
                if (message == null)
                {
                    UserDirectoryManager.DirectoryService.ResetPassword(_params.CurrentUser.Id, _password.Password, out businessResult);
                    if (businessResult.HasViolations())
                        message = businessResult.Violations[0].Message;
                }
            }
            if (message != null)
            {
                DialogBox.ShowMessage(message);
                e.DialogResult = DialogResult.None;
            }
        }
    }
}
