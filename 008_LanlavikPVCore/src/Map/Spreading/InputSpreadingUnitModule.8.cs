using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public partial class InputSpreadingUnitModule : PVModule<SpreadingUnit, InputSpreadingUnit.SpreadingUnitView>
	{
	}
}
