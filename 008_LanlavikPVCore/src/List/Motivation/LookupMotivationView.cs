/*
 * Adds display-only properties to a lookup motivation: a foreground and a font style derived
 * through PVLookupHelper from its IsReferential and IsVisible flags.
 */
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Motivation
{
    public class LookupMotivationView : EntityViewBase<LookupMotivation>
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
