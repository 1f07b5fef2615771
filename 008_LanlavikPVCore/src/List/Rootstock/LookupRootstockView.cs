/*
 * Display wrapper for a lookup rootstock. It exposes colour and font-style strings that
 * PVLookupHelper derives from the entity's referential and visibility flags.
 */
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Rootstock
{
    public class LookupRootstockView : EntityViewBase<LookupRootstock>
    {
        public string ReferentialForeground
        {
            get
            {
                // Recomputed on every read from the current entity values; nothing is cached.
                return PVLookupHelper.GetForeground(Entity.IsReferential, Entity.IsVisible);
            }
        }

        public string ReferentialFontStyle
        {
            get
            {
                return PVLookupHelper.GetReferentialFontStyle(Entity.IsReferential);
            }
        }
    }
}
