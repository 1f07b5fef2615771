namespace Lanlavik.PV.Core.Right.InstanceRight
{
    /// <summary>
    /// Logique d'interaction pour RoleInstanceRightControl.xaml
    /// </summary>
    public partial class RoleInstanceRightControl : Windows.UIControl
	{
        /// <summary>
        /// Create a new <see cref="RoleInstanceRightControl"/>.
        /// </summary>
        public RoleInstanceRightControl()
        {
			// Loads the XAML layout, which also sets the control's name; without this call the
			// control stays unnamed.
			InitializeComponent();			
        }
	}

}
