using System;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>Base of the lookup filters: how much to load, a text the label starts with or contains and the length it must
    /// reach before the lookup shows an error for it, whether the lookup's filter is on, whether a user entry may be made from a referential one; NoneValueGuidId is the id of the
    /// "none" choice a lookup list may offer. The screens set these through the base whatever the lookup.</summary>
    public class LookupFilterBase
    {
        public static readonly Guid NoneValueGuidId = new Guid("00000000-0000-0000-0000-000000000001");

        public LoadingLevel LoadingLevel { get; set; }

        public string FilterValue { get; set; }

        /// <summary>Length the typed text must reach before the lookup shows an error for it.</summary>
        public int FilterValueMinLength { get; set; }

        /// <summary>Whether the lookup filters its items on the typed text (off: every item is offered).</summary>
        public bool IsFilterEnable { get; set; }

        /// <summary>Whether the user may create an entry of their own from a referential one in the lookup.</summary>
        public bool CanCreateUserDataFromReferential { get; set; }
    }
}
