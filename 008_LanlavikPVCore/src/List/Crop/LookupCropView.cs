/*
 * Display wrapper for one crop lookup entry that turns its IsReferential, IsVisible and IsUsed
 * flags into foreground, font-style and font-weight strings through PVLookupHelper.
 */
using Lanlavik.PV.Common.Lookup;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupCropView : Windows.Data.EntityViewBase<Common.List.Crop.LookupCrop>
    {
        public string ReferentialForeground
        {
            get
            {
                // Both flags feed the foreground, so a change to either one can change this value.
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

        public string UsedFontWeight
        {
            get
            {
                return PVLookupHelper.GetUsedFontWeight(Entity.IsUsed);
            }
        }
    }
}
