/*
 * Keeps the generated login up to date while the user types a new name. Each key release in the
 * first-name or last-name box copies that box's text into the rename-user updating entity. It then
 * recomputes NewLogin from both names through AssistanceActionRule.GetLogin. The module is found
 * by searching the visual tree for the enclosing InputAssistanceActionForm.
 */
using Lanlavik.PV.Core.Assistance;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

using Lanlavik.Data;

namespace Lanlavik.PV.Core.Assistance
{
    /// <summary>
    /// Interaction logic for RenameUserControl.
    /// </summary>
    public partial class RenameUserControl : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenameUserControl" /> class.
        /// </summary>
        public RenameUserControl()
            : base()
        {
            this.InitializeComponent();

            // The handlers run on KeyUp, so the login is rebuilt after each key is released rather
            // than when focus leaves the box.
            xNewUserFirstName.KeyUp += new KeyEventHandler(XNewUserFirstName_KeyUp);
            xNewUserLastName.KeyUp += new KeyEventHandler(XNewUserLastName_KeyUp);
        }

        private void XNewUserFirstName_KeyUp(object sender, KeyEventArgs e)
        {
            var module = this.SearchInVisualTree<InputAssistanceActionForm>().Module;

            // Nothing is updated until the module has loaded a current item.
            if (module?.CurrentItem != null)
            {
                var renameUser = module.CurrentItem.RenameUser.UpdatingEntity;
                renameUser.NewUserFirstName = this.xNewUserFirstName.Text;
                // The login is built from the whole entity, so it reflects the latest text in both
                // name boxes.
                module.CurrentItem.RenameUser.NewLogin = AssistanceActionRule.GetLogin(renameUser);
            }
        }

        private void XNewUserLastName_KeyUp(object sender, KeyEventArgs e)
        {
            var module = this.SearchInVisualTree<InputAssistanceActionForm>().Module;
            if (module?.CurrentItem != null)
            {
                var renameUser = module.CurrentItem.RenameUser.UpdatingEntity;
                // This mirrors the first-name handler for the last name, so either box changes the
                // same login.
                renameUser.NewUserLastName = this.xNewUserLastName.Text;
                module.CurrentItem.RenameUser.NewLogin = AssistanceActionRule.GetLogin(renameUser);
            }
        }
    }
}
