/*
 * Supplies grouped-plot views with the islet list, a city looked up by string id, and a nullable
 * agricultural surface category and conversion flag.
 */
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.Progiciel.Data.PostalAddress;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot
{
    public interface IGroupedPlotViewDataProvider
    {        
        List<LookupIslet> GetIslets();

        City GetCity(string cityId);

        Common.List.Crop.AgriculturalSurfaceCategory? GetAgriculturalSurfaceCategory();

        bool? GetPPConversion();
    }
}
