/*
 * Defines the input contract for cadastral plots. It covers add, filtered load, update and delete,
 * copying cadastral plots into plots, secondary objects or spreading units, importing Arendas
 * contract data, and a harvest-year check for grouped input. Every write call takes the plot
 * collection together with its PVMapObject list and a sheet id, so data and geometry travel in one
 * call. Each call reports its outcome through the BusinessResult it returns.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.CadastralPlot.Arendas;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Contrat du service InputCadastralPlotService
    /// </summary>
    public interface IInputCadastralPlotService
    {
        BusinessResult AddCadastralPlots(CadastralPlotCollection cadastralPlots, List<PVMapObject> addedMapObjects, Guid sheetId);

        BusinessResult<CadastralPlotCollection> LoadCadastralPlots(CadastralPlotFilter filter);

        /// <summary>
        /// geometryModified is a separate flag from the map object list, so the caller states
        /// explicitly whether shapes changed.
        /// </summary>
        BusinessResult UpdateCadastralPlots(CadastralPlotCollection cadastralPlots, List<PVMapObject> modifiedMapObjects, Guid sheetId, bool geometryModified);

        BusinessResult DeleteCadastralPlots(List<Guid> cadastralPlotIds);

        /// <summary>
        /// The three copy calls have the same shape: a HashSet of source ids, which cannot hold
        /// duplicates, plus CopyToSettings, and a CopyToResult in return.
        /// </summary>
        BusinessResult<CopyToResult> CopyCadastralPlotsToPlots(HashSet<Guid> ids, CopyToSettings copyToSettings);

        BusinessResult<CopyToResult> CopyCadastralPlotsToSecondaryObjects(HashSet<Guid> ids, CopyToSettings copyToSettings);

        BusinessResult<CopyToResult> CopyCadastralPlotsToSpreadingUnits(HashSet<Guid> ids, CopyToSettings copyToSettings);

        BusinessResult<List<ImportArendasContractDataReturn>> ImportArendasContractData(List<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot> cadastralPlots);

        /// <summary>
        /// Checks one grouped cadastral plot id against a list of cadastral plots and gives back
        /// only a BusinessResult with no payload.
        /// </summary>
        BusinessResult CheckCadastralPlotHarvestYearForGroupedInput(Guid groupedCadastralPlotId, List<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot> cadastralPlots);
    }
}
