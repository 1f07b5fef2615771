using System;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>Base of the lookup filters; NoneValueGuidId is the id of the "none" choice a lookup list may offer.</summary>
    public class LookupFilterBase
    {
        public static readonly Guid NoneValueGuidId = new Guid("00000000-0000-0000-0000-000000000001");
    }
}
