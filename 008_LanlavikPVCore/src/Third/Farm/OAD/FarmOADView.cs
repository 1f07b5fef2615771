using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third.Farm.OAD;

namespace Lanlavik.PV.Core.Third.Farm.OAD
{
    public partial class FarmOADView : EntityViewBase<FarmOAD>
    {
    }
}
