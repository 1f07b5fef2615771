using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// Contract of the unit loading service (<see cref="LoadUnitService"/>) the client calls.
    /// </summary>
    public interface ILoadUnitService
    {
        /// <summary>The surface unit the settings give to a kind of plot.</summary>
        Unit LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType plotKind, out BusinessResult businessResult);

        /// <summary>The kinds of unit that have units of the usage given, in their order.</summary>
        System.Collections.Generic.List<LookupUnitKind> LoadUnitKinds(UnitUsageKinds unitUsage, out BusinessResult businessResult);
    }
}
