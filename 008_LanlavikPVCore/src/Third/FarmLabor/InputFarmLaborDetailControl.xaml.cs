/*
 * When the module raises CurrentThirdUserAttached, the control arms a one-shot chain. On the user
 * tab item's next visibility change, it selects that tab if the tab became visible and hooks the
 * login box's Loaded event, which then moves keyboard focus into the login box. Each handler
 * detaches itself once it runs, so the chain is used up after one pass.
 */
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using System.Windows;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// User control of the farmLabor detail.
    /// </summary>
    public partial class InputFarmLaborDetailControl : UIControl
    {
        private InputFarmLaborModule _module;

        /// <summary>
        /// Gets or sets the farmLabor module.
        /// </summary>
        /// <value>
        /// The farmLabor module.
        /// </value>
        public InputFarmLaborModule Module
        {
            get
            {
                return _module;
            }
            set
            {
                // Unhooking the previous module stops a replaced module from still driving this
                // control.
                if (_module != null)
                {
                    _module.CurrentThirdUserAttached -= Module_CurrentThirdUserAttached;
                }

                _module = value;

                if (_module != null)
                {
                    _module.CurrentThirdUserAttached += Module_CurrentThirdUserAttached;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputFarmLaborDetailControl" /> class.
        /// </summary>
        public InputFarmLaborDetailControl()
        {
            InitializeComponent();
        }

        private void Module_CurrentThirdUserAttached(object sender, System.EventArgs e)
        {
            xFarmLaborUserTabItem.IsVisibleChanged += FarmLaborLaborUserDescription_IsVisibleChanged;
        }

        private void FarmLaborLaborUserDescription_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // A change to hidden selects nothing, but the finally block still unsubscribes, so
                // the chain ends there without focusing the login box.
                if ((bool)e.NewValue && sender == xFarmLaborUserTabItem)
                {
                    xFarmLaborTabControl.SelectedItem = xFarmLaborUserTabItem;
                    xFarmLaborUserDescriptionControl.xUserLogin.Loaded += UserLogin_Loaded;
                }
            }
            finally
            {
                // Because this sits in finally, the handler is removed even if selecting the tab
                // throws.
                if (sender == xFarmLaborUserTabItem)
                {
                    xFarmLaborUserTabItem.IsVisibleChanged -= FarmLaborLaborUserDescription_IsVisibleChanged;
                }
            }
        }

        private void UserLogin_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ExtendedTextBox ext)
            {
                try
                {
                    ext.Focus();
                }
                finally
                {
                    // Detaching in finally keeps later reloads of the login box from taking focus
                    // again.
                    ext.Loaded -= UserLogin_Loaded;
                }
            }
        }
    }
}
