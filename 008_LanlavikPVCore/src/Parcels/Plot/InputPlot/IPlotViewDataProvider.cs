/*
 * Supplies a plot view with its islet's city and a nullable surface category and conversion flag.
 */
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    public interface IPlotViewDataProvider
    {
        City GetIsletCity();

        Common.List.Crop.AgriculturalSurfaceCategory? GetAgriculturalSurfaceCategory();

        bool? GetPPConversion();
    }
}
