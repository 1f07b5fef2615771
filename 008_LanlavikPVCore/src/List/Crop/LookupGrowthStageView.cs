/*
 * Wraps a growth stage entity for display and exposes a font style derived, through the lookup
 * helper, from the entity's referential flag.
 */
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupGrowthStageView : EntityViewBase<LookupGrowthStage>
    {
        public string ReferentialFontStyle
        {
            get
            {
                return PVLookupHelper.GetReferentialFontStyle(Entity.IsReferential);
            }
        }
    }
}
