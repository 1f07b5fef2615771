using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>The families of targets a target lookup shows, as flags; the data value of each family is the target kind id
    /// (<c>TargetKindId</c>) of its targets. The ids follow the order the target lookup's filter offers the families in
    /// (weeds, diseases, pests, others): the first commit gives no table of them.</summary>
    [Flags]
    public enum TargetKinds
    {
        /// <summary>No family chosen: every target is shown.</summary>
        [EnumValueDescription("TargetKinds.None", "0")]
        None = 0,
        [EnumValueDescription("TargetKinds.Weeds", "1")]
        Weeds = 1,
        [EnumValueDescription("TargetKinds.Diseases", "2")]
        Diseases = 2,
        [EnumValueDescription("TargetKinds.Pests", "3")]
        Pests = 4,
        [EnumValueDescription("TargetKinds.Others", "4")]
        Others = 8,
        Weed = Weeds,
        Disease = Diseases,
        Pest = Pests,
        Other = Others
    }
}
