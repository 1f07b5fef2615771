namespace Lanlavik.PV.Common.Action
{
    /// <summary>Filter of the action status lookup: the statuses asked for, a text their name contains, and whether the
    /// advised status is left out.</summary>
    public class LookupActionStatusFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>Leaves the advised status out of the list.</summary>
        public bool HideAdvised { get; set; }
    }
}
