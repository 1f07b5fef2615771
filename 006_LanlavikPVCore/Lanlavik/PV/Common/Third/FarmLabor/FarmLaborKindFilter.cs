namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Filter of the farm labor kinds.</summary>
    public class FarmLaborKindFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        /// <summary>Whether the work provider kind (id 0) comes first in the list.</summary>
        public bool LoadWorkProviderKind { get; set; }
    }
}
