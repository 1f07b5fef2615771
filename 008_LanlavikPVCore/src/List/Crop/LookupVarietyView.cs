/*
 * Exposes display strings for one lookup row: foreground from the referential and visibility
 * flags, font style from the referential flag, and font weight from the used flag. Each value is
 * computed by PVLookupHelper on every read.
 */
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupVarietyView : EntityViewBase<LookupVariety>
    {
        public string ReferentialForeground
        {
            get
            {
                return PVLookupHelper.GetForeground(this.Entity.IsReferential, this.Entity.IsVisible);
            }
        }

        public string ReferentialFontStyle
        {
            get
            {
                return PVLookupHelper.GetReferentialFontStyle(this.Entity.IsReferential);
            }
        }

        public string UsedFontWeight
        {
            get
            {
                return PVLookupHelper.GetUsedFontWeight(this.Entity.IsUsed);
            }
        }
    }
}
