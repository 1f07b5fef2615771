/*
 * Declares an empty sealed type with no members, unlike the generated price view of the same name
 * in the parent namespace.
 */
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis.Harvest
{
    public sealed class HarvestCockpitItemPriceDetailView
    {
    }
}
