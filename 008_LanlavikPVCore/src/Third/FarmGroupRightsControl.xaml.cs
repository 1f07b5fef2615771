/*
 * Partial code-behind class whose constructor only loads its XAML-defined layout.
 */
namespace Lanlavik.PV.Core.Third
{
	public partial class FarmGroupRightsControl
	{

		public FarmGroupRightsControl()
		{
			this.InitializeComponent();
		}

	}
}
