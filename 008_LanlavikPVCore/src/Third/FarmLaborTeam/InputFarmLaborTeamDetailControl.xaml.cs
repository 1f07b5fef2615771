/*
 * A UI control whose constructor only loads its XAML-defined layout.
 */
namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
	public partial class InputFarmLaborTeamDetailControl : Lanlavik.Windows.UIControl
	{
		public InputFarmLaborTeamDetailControl()
    {
			// Named child elements are unset until this call runs.
			InitializeComponent();
    }
}
}
