/*
 * Checks plots against reference data in the database and works out which linked plots need their
 * cadastral data updated. The soil-kind check sends the plot, city and soil-kind ids to SQL as a
 * table parameter and maps the rows it gets back to the plots passed in. The characteristic checks
 * run one plot at a time. Each check builds its own BusinessResult and data-access object over the
 * caller's connection, then attaches alert violations to the characteristic values at fault. The
 * cadastral listing runs only outside synchronisation and only for plots of kind 1; it loads the
 * stored plot with its linked plots and hands them to PlotRule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IC.Core;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotRuleService
    {
        #region CheckInvalidSoilKind

        /// <summary>
        /// Returns the plots whose soil kind has no row for their city's level-2 region; a plot
        /// whose city is unknown or has no level-2 region drops out of the inner joins and is not
        /// reported.
        /// </summary>
        public static BusinessResult<List<Common.Parcels.Plot.Plot>> CheckInvalidSoilKind(IEnumerable<Common.Parcels.Plot.Plot> plots)
        {
            var businessResult = new BusinessResult<List<Common.Parcels.Plot.Plot>>();
            // Only plots that have a description, a city id and a soil kind can be checked; all
            // other plots are neither sent to the query nor reported.
            var plotsWithSoilKind = plots.Where(item => item?.PlotDescription != null &&
                                                        item.PlotDescription.CityId.IsNotNullOrEmpty() &&
                                                        item.PlotDescription.SoilKindId.HasValue);
            // No candidate plots means an empty list is returned and no session is opened.
            if (!plotsWithSoilKind.Any())
            {
                businessResult.Value = new List<Common.Parcels.Plot.Plot>();
                return businessResult;
            }

            // Value1, Value2 and Value3 are the tuple items in order: plot id, city id, soil kind
            // id. The left join leaves S null when the region has no row for that soil kind, which
            // is the case the WHERE clause keeps.
            var query = @"
SELECT P.Value1 AS PlotId
FROM @Plots P
INNER JOIN PV.City C on P.Value2 = C.Id
INNER JOIN PV.RegionLevel2 R ON R.LocationId = C.RegionLevel2LocationId
LEFT OUTER JOIN PV.RegionLevel2_SoilKind S ON S.RegionLevel2LocationId = R.LocationId and P.Value3 = S.SoilKindId
WHERE S.DomainId IS NULL ;
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // CityId is a string parsed with new Guid, so a malformed value throws
                    // FormatException before the query runs.
                    command.Parameters.Add(SqlQueryService.CreateNListParameter("@Plots", plotsWithSoilKind.Select(item => new Tuple<Guid, Guid, Guid>(item.Id, new Guid(item.PlotDescription.CityId), item.PlotDescription.SoilKindId.Value)).ToList()));

                    using (var reader = command.ExecuteReader())
                    {
                        businessResult.Value = new List<Common.Parcels.Plot.Plot>();
                        while (reader.Read())
                        {
                            // plotsWithSoilKind is a deferred Where, so the filter is enumerated
                            // again for each row. If two input plots share an id, First returns
                            // the earlier one.
                            businessResult.Value.Add(plotsWithSoilKind.First(item => item.Id == reader.GetGuidFromDataReader("PlotId")));
                        }
                    }

                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion

        #region CheckCharacteristics

        /// <summary>
        /// Orders plots by IsletId. Reading IsletId.Value throws InvalidOperationException when it
        /// is null, so only plots with an islet id may be sorted with this comparer.
        /// </summary>
        class PlotIsletIdComparer : IComparer<Common.Parcels.Plot.Plot>
        {
            public int Compare(Common.Parcels.Plot.Plot x, Common.Parcels.Plot.Plot y)
            {
                return x.PlotDescription.IsletId.Value.CompareTo(y.PlotDescription.IsletId.Value);
            }
        }

        /// <summary>
        /// Plots with null or empty DataCharacteristics are skipped. For every other plot, both
        /// existence checks run and their violations and errors are merged into one result.
        /// </summary>
        static BusinessResult CheckCharacteristics(IList<Common.Parcels.Plot.Plot> plots, ConnectBase conn)
        {
            var businessResult = new BusinessResult();
            foreach (var plot in plots.Where(p => p.DataCharacteristics.IsNotNullOrEmpty()))
            {
                businessResult.Merge(CheckCharacteristicExisting(plot, conn));
                businessResult.Merge(CheckCharacteristicItemListExisting(plot, conn));
            }
            return businessResult;
        }

        /// <summary>
        /// The data-access service writes into the same businessResult through BR, so database
        /// errors and the violations added below end up in the one result returned.
        /// </summary>
        internal static BusinessResult CheckCharacteristicExisting(Common.Parcels.Plot.Plot plot, ConnectBase conn)
        {
            ParameterHelper.CheckNullParameter(plot, "plot");

            var businessResult = new BusinessResult();
            var characDa = new CharacteristicDalService
            {
                Connect = conn,
                BR = businessResult
            };

            var service = new CharacteristicRuleService(Concept.PlotZone) {CharacDA = characDa};

            var characteristicExistingResult = service.CheckCharacteristicExisting(plot.DataCharacteristics);
            businessResult.Merge(characteristicExistingResult);

            // On a failed lookup, or when no ids are returned, the method returns without adding
            // violations.
            if (!businessResult.IsSuccess || characteristicExistingResult.Value.IsNullOrEmpty())
            {
                return businessResult;
            }

            foreach (var characteristicId in characteristicExistingResult.Value)
            {
                // First throws InvalidOperationException when no characteristic matches, so every
                // returned id must belong to plot.DataCharacteristics.
                var characteristic = plot.DataCharacteristics.First(item => item.CharacteristicId == characteristicId);
                if (characteristic != null)
                {
                    // The violation is attached along the path plot, DataCharacteristics, that
                    // characteristic, Value. It is raised at AlertOnValidate level, with the
                    // characteristic name as the message argument.
                    businessResult.EntitiesRef[plot].PropertiesRef["DataCharacteristics"]
                        .EntityChildRef[characteristic].PropertiesRef["Value"]
                        .Violations.Add(
                            BusinessErrorKindsPV.FieldRef.FieldRefBase,
                            BusinessViolationLevel.AlertOnValidate,
                            "Core.Characteristic.Supplement.Message.ExistingErrorMessage",
                            characteristic.Name);
                }
            }

            return businessResult;
        }
        /// <summary>
        /// Same flow as CheckCharacteristicExisting, but it calls the item-list check and uses the
        /// ItemListExistingErrorMessage key.
        /// </summary>
        internal static BusinessResult CheckCharacteristicItemListExisting(Common.Parcels.Plot.Plot plot, ConnectBase conn)
        {
            ParameterHelper.CheckNullParameter(plot, "plot");

            var businessResult = new BusinessResult();
            var characDa = new CharacteristicDalService
            {
                Connect = conn,
                BR = businessResult
            };

            var service = new CharacteristicRuleService(Concept.PlotZone) { CharacDA = characDa };

            var characteristicItemListExistingResult = service.CheckCharacteristicItemListExisting(plot.DataCharacteristics);
            businessResult.Merge(characteristicItemListExistingResult);

            if (!businessResult.IsSuccess || characteristicItemListExistingResult.Value.IsNullOrEmpty())
            {
                return businessResult;
            }

            foreach (var characteristicId in characteristicItemListExistingResult.Value)
            {
                var characteristic = plot.DataCharacteristics.First(item => item.CharacteristicId == characteristicId);
                if (characteristic != null)
                {
                    businessResult.EntitiesRef[plot].PropertiesRef["DataCharacteristics"]
                        .EntityChildRef[characteristic].PropertiesRef["Value"]
                        .Violations.Add(
                            BusinessErrorKindsPV.FieldRef.FieldRefBase,
                            BusinessViolationLevel.AlertOnValidate,
                            "Core.Characteristic.Supplement.Message.ItemListExistingErrorMessage",
                            characteristic.Name);
                }
            }

            return businessResult;
        }

        #endregion

        #region ListCadastralToUpdate

        /// <summary>
        /// Returns an empty list when a sync context is active, when PlotCrop is null, or when the
        /// plot kind is not 1. It also returns an empty list when loading fails or when no plots
        /// are linked with kind RecordedOnPrincipal.
        /// </summary>
        public static List<CadastralToUpdate> ListCadastralToUpdate(Common.Parcels.Plot.Plot newPlot, PlotInfoLevels infoLevels, ConnectBase connectLocal, BusinessResult businessResult)
        {
            var listCadastralToUpdate = new List<CadastralToUpdate>();

            // Si on est pas en synchro et que la parcelle est une principale
            // Alors on regarde si elle est lié a des parcelles de surface, isolées, intercalaires.
            if (SyncSqlQueryService.CurrentSyncContext == null
                && newPlot.PlotCrop?.PVPlotKindId == 1)
            {
                var linkedIds = PlotDalService.LoadLinkedPlotIds(new List<Guid> { newPlot.Id }, PVPlotKinds.RecordedOnPrincipal, (Connect)connectLocal, businessResult);
                // businessResult is shared with the caller, so an error already recorded before
                // this call also stops the lookup here.
                if (businessResult.IsSuccess && linkedIds?.Count > 0)
                {
                    var plots = new PlotCollection();
                    #region GET Plots

                    new PlotDalService()
                        .Load(new PlotFilter
                        {
                            Ids = new HashSet<Guid>(linkedIds.Select(item => item.Item2).Union(new List<Guid> { newPlot.Id })),
                            LoadingLevel = LoadingLevel.Full
                        }, infoLevels, plots, (Connect)connectLocal, businessResult);

                    #endregion

                    if (businessResult.IsSuccess)
                    {
                        var linkedPlots = new PlotCollection(plots.Where(item => !Equals(item.Id, newPlot.Id)));
                        // The stored copy of the plot, the incoming newPlot and the other loaded
                        // plots are passed separately. First throws if the plot was not found in
                        // the database.
                        listCadastralToUpdate = PlotRule.ListCadastralToUpdate(plots.First(item => Equals(item.Id, newPlot.Id)), newPlot, linkedPlots);
                    }
                }
            }

            return listCadastralToUpdate;
        }

        #endregion

        #region ListCadastralForSecondaryPlots

        public static PlotCollection ListCadastralForSecondaryPlots(Common.Parcels.Plot.Plot plot, PlotInfoLevels infoLevels, ConnectBase connectLocal, BusinessResult businessResult)
        {
            // Gives whatever PlotRule.ApplyCadastralToUpdate builds from the list, which is empty
            // in every case where ListCadastralToUpdate skips its lookup.
            return PlotRule.ApplyCadastralToUpdate(ListCadastralToUpdate(plot, infoLevels, connectLocal, businessResult));
        }

        #endregion
    }
}
