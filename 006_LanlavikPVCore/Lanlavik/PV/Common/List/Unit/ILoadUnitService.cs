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
    }
}
