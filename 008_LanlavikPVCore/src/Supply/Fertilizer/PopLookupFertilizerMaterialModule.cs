using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// The pop-up module of the spreading materials, under which <see cref="LookupFertilizerMaterialModule"/> is published.
    /// </summary>
    public sealed class PopLookupFertilizerMaterialModule : UICustomLookupModule<PopLookupFertilizerMaterialModule, LookupFertilizerMaterial, short, LookupFertilizerMaterialFilter>
    {
    }
}
