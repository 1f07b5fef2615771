/*
 * Moves the user to the user-description panel and its login box after the module raises its
 * CurrentThirdUserAttached event. Each such event arms a handler on the panel's visibility. When
 * the panel next becomes visible, it is made the selected item of the detail container, and a
 * Loaded handler on the login box gives that box focus. Each handler removes itself after it runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;


namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    /// <summary>
    /// Logique d'interaction pour InputCompanyLaborDetailControl.xaml
    /// </summary>
    public partial class InputCompanyLaborDetailControl : UIControl
    {
        #region Properties

        private InputCompanyLaborModule _module;
        /// <summary>
        /// Obtient ou définit le module .
        /// </summary>
        public InputCompanyLaborModule Module
        {
            get
            {
                return _module;
            }
            set
            {
                // The old module is detached before the new one is attached, so a replaced module
                // no longer calls into this control. Assigning null only detaches.
                if (_module != null)
                {
                    _module.CurrentThirdUserAttached -= new InputThirdModule<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, InputCompanyLabor.CompanyLaborView, CompanyLaborDeleteManager, Guid>.EventHandler(Module_CurrentThirdUserAttached);
                }
                _module = value;
                if (_module != null)
                {
                    _module.CurrentThirdUserAttached += new InputThirdModule<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, InputCompanyLabor.CompanyLaborView, CompanyLaborDeleteManager, Guid>.EventHandler(Module_CurrentThirdUserAttached);                    
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InputCompanyLaborDetailControl"/> class.
        /// </summary>
        public InputCompanyLaborDetailControl()
        {
            InitializeComponent();
        }

        private void Module_CurrentThirdUserAttached(object sender, System.EventArgs e)
        {
            // This is added again on every module event, so two events before the panel's
            // visibility changes leave two subscriptions.
            xCompanyLaborUserDescription.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CompanyLaborUserDescription_IsVisibleChanged);
        }

        private void CompanyLaborUserDescription_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // IsVisible reports a boxed bool. Only a change to visible selects the panel; a
                // change to hidden just lets the finally block remove the handler.
                if ((bool)e.NewValue && sender == xCompanyLaborUserDescription)
                {
                    xCompanyLaborDetail.SelectedItem = xCompanyLaborUserDescription;
                    xUserDescription.xUserLogin.Loaded += new RoutedEventHandler(UserLogin_Loaded);
                }
            }
            finally
            {
                if (sender == xCompanyLaborUserDescription)
                {
                    // Removing with a new delegate works because delegates compare equal by target
                    // and method.
                    xCompanyLaborUserDescription.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(CompanyLaborUserDescription_IsVisibleChanged);
                }
            }           
        }

        private void UserLogin_Loaded(object sender, RoutedEventArgs e)
        {
            ExtendedTextBox extendedTextBox = sender as ExtendedTextBox;
            if (extendedTextBox != null)
            {
                try
                {
                    extendedTextBox.Focus();
                }
                finally
                {
                    // This runs in finally, so focus is attempted only on this first load, even if
                    // Focus throws.
                    extendedTextBox.Loaded -= new RoutedEventHandler(UserLogin_Loaded);
                }
            }
        }
    }
}
