/*
 * Builds a centred login form in code, with a text box and a password box. Their values flow into
 * the data context's CurrentItem.Login and CurrentItem.Password. The login binds directly. The
 * password box's content is copied into the control's own Password property on each change, and
 * that property is bound two-way to the item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.PV.Common.Wizard
{
    /// <summary>
    /// The identification step of the eLMID wizard: the user's eLMID login and password, written into the module's
    /// current item (its data context's CurrentItem.Login and CurrentItem.Password).
    /// </summary>
    public class ElmidModuleUserLoginControl : UserControl
    {
        /// <summary>
        /// BindsTwoWayByDefault lets any binding on Password write back without stating a mode.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(ElmidModuleUserLoginControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ElmidModuleUserLoginControl()
        {
            var login = new TextBox { Margin = new Thickness(5) };
            // Writes Login to the item on every keystroke rather than when focus is lost.
            login.SetBinding(TextBox.TextProperty, new Binding("CurrentItem.Login") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var password = new PasswordBox { Margin = new Thickness(5) };
            // The copy runs only from box to property: a Password coming from the item is never
            // put into the box, so the box starts empty.
            password.PasswordChanged += (s, e) => Password = password.Password;
            // The control's own binding uses the inherited DataContext, so each copied password
            // reaches CurrentItem.Password.
            SetBinding(PasswordProperty, new Binding("CurrentItem.Password") { Mode = BindingMode.TwoWay });

            var panel = new StackPanel { Orientation = Orientation.Vertical, Width = 250, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = ApplicationResources.Instance.GetString("Core.eLMID.ElmidForm.Login"), Margin = new Thickness(5, 5, 5, 0) });
            panel.Children.Add(login);
            panel.Children.Add(new TextBlock { Text = ApplicationResources.Instance.GetString("Core.eLMID.ElmidForm.Password"), Margin = new Thickness(5, 5, 5, 0) });
            panel.Children.Add(password);
            Content = panel;
        }

        /// <summary>The password typed (a password box cannot be bound).</summary>
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }
    }
}
