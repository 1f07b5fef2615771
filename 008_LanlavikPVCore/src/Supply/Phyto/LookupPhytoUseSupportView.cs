/*
 * Wraps a phyto-use support for display, taking its foreground from both the referential and
 * visibility flags and its font style from the referential flag alone, each computed by
 * PVLookupHelper.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class LookupPhytoUseSupportView : EntityViewBase<LookupPhytoUseSupport>
    {
        public string ReferentialForeground
        {
            get { return PVLookupHelper.GetForeground(Entity.IsReferential, Entity.IsVisible); }
        }

        public string ReferentialFontStyle
        {
            get { return PVLookupHelper.GetReferentialFontStyle(Entity.IsReferential); }
        }
    }
}
