using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Core.Mobility.WizardOrganismMobility
{
    public partial class WizardOrganismMobilityEntityView : EntityViewBase<WizardOrganismMobilityEntity>
    {
    }
}
