/*
 * Checks plots against stored data before they are saved. The public static checks each take their
 * own connection and BusinessResult. They compare a plot's botanical species with the stored one,
 * compare the plot's attachment kind with its harvest's species, cap cadastral worked areas at the
 * stored surfaces, and detect a farm change. The private instance method CheckExistingData runs
 * reference checks in a fixed order, and the first failure stops the rest. Database work in each
 * method runs in its own DataAccessSession, which is completed only on the paths shown.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotRuleService
    {
        /// <summary>
        /// Raises an EntityRefBase error when the botanical species of the plot's current crop
        /// differs from the species already stored for plots on the same support.
        /// </summary>
        public static void CheckBotanicalSpeciesChanged(Common.Parcels.Plot.Plot plot, ConnectBase connect, BusinessResult businessResult)
        {
            // Only plot is checked for null, and plot.PlotDescription and plot.PlotCrop are
            // dereferenced below without checks.
            ParameterHelper.CheckNullParameter(plot, "plot");
            // A null result is replaced by a local one so the session and the violation below
            // always have an instance to write to; the caller then cannot see what was added.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Reads the species reached from stored plots with this SupportId, through their
            // harvest. This is the expected value.
            string cropCommandText = @"   SELECT PV_System.BotanicalSpecies.Id
                                                FROM PV_System.BotanicalSpecies
                                                    INNER JOIN PV.Harvest
                                                    ON PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId
                                                    INNER JOIN PV.Plot
                                                    ON PV.Plot.CropId = PV.Harvest.Id
                                                WHERE PV.Plot.SupportId = @SupportId
                                                AND PV.Harvest.DomainId = @DomainId;";
            // Reads the species of a single harvest by id, used for the plot's current crop. This
            // is the actual value.
            string harvestCommandText = @"   SELECT PV_System.BotanicalSpecies.Id
                                                FROM PV_System.BotanicalSpecies
                                                    INNER JOIN PV.Harvest
                                                    ON PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId
                                                WHERE PV.Harvest.Id = @HarvestId
                                                AND PV.Harvest.DomainId = @DomainId;";
            // Use data access session
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, businessResult))
            {
                // Both stay null when no row is found, and actual also stays null when the plot
                // has no crop id.
                int? expected = null;
                int? actual = null;

                // Both commands use the same session, so they run on the same connection.
                using (var comm = session.CreateSqlCommand(cropCommandText))
                {
                    comm.Parameters.Clear();
                    comm.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    comm.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", plot.PlotDescription.SupportId));

                    expected = comm.ExecuteScalar().CommandResultAsInt;
                }

                // With no crop id, the second query is skipped, and the result depends only on
                // whether a stored species exists.
                if (plot.PlotCrop.CropId.HasValue)
                {
                    using (var comm = session.CreateSqlCommand(harvestCommandText))
                    {
                        comm.Parameters.Clear();
                        comm.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        comm.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", plot.PlotCrop.CropId.Value));

                        actual = comm.ExecuteScalar().CommandResultAsInt;
                    }
                }

                // The comparison is on nullable ints, so null equals null. With no stored species
                // and no crop there is no error, but stored species 5 against no crop (null) is an
                // error.
                if (expected != actual)
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error);
                }
                // Complete runs whether or not a violation was added, because the violation is a
                // business result, not a data failure.
                session.Complete();
            }
        }

        /// <summary>
        /// Maps each harvest id to the attachment kind of its botanical species. Species are
        /// matched only within the Lanlavik domain, so a harvest whose species lies elsewhere is
        /// left out of the map.
        /// </summary>
        private static Dictionary<Guid, AttachmentKind> GetAttachmentKinds(IList<Guid> cropIds, ConnectBase connect, BusinessResult br)
        {
            // @LanlavikDomainId limits the species join, while @DomainId limits the harvests. The
            // harvest ids come from a table-valued parameter, so a single round trip serves any
            // number of ids, and an empty list yields an empty map.
            string commandText = @"
SELECT H.Id, BS.AttachmentKindId
FROM PV.Harvest H
    INNER JOIN PV_System.BotanicalSpecies BS ON H.BotanicalSpeciesId = BS.Id AND BS.DomainId = @LanlavikDomainId
WHERE 
    H.DomainId = @DomainId
    AND H.Id IN (SELECT id FROM @HarvestIds)
";
            Dictionary<Guid, AttachmentKind> dicCapAttachmentKind = new Dictionary<Guid, AttachmentKind>();

            // Use data access session
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var comm = session.CreateSqlCommand(commandText))
                {
                    comm.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    comm.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", cropIds));

                    using (var reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The stored integer is cast straight to the enum. Add throws if the
                            // same harvest id is read twice.
                            dicCapAttachmentKind.Add(reader.GetGuid(0), (AttachmentKind)reader.GetInt32(1));
                        }
                    }
                    session.Complete();
                }
            }
            return dicCapAttachmentKind;
        }

        /// <summary>
        /// Checks the attachment kind chosen on each plot crop against the rules for the plot kind
        /// and against the attachment kind of the crop's botanical species, adding one error per
        /// broken rule to br.
        /// </summary>
        public static void CheckAttachmentKind(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
        {
            // Only plots that have a crop, are not Treatment plots, and have an attachment kind
            // other than Undefined or None are checked.
            IEnumerable<Common.Parcels.Plot.Plot> plotCrops = plots
                .Where(item => item.PlotCrop != null)
                .Where(item => item.PlotCrop.PVPlotKindId != (Int32)ProgicielEntitiesHelper.SystemKindsPV.PlotKind.Treatment)
                .Where(item => item.PlotCrop.AttachmentKind != AttachmentKind.Undefined && item.PlotCrop.AttachmentKind != AttachmentKind.None);

            if (!plotCrops.Any())
            {
                return;
            }

            // Ids are de-duplicated before the lookup, so plots sharing a crop cost one row. Plots
            // whose crop id fails IsNullOrEmpty are not sent.
            List<Guid> cropIds = plotCrops.Where(item => !item.PlotCrop.CropId.IsNullOrEmpty()).Select(item => item.PlotCrop.CropId.Value).Distinct().ToList();

            // Lookup errors go to a separate result that is merged after the loop. This places
            // them after any per-plot errors in br.
            BusinessResult required = new BusinessResult();
            Dictionary<Guid, AttachmentKind> dicCapAttachmentKind = PlotRuleService.GetAttachmentKinds(cropIds, connect, required);

            foreach (var plot in plotCrops)
            {
                // A missing crop id becomes the default Guid, which the IsNullOrEmpty test below
                // turns into Undefined, the same value used for a crop absent from the map.
                Guid cropId = plot.PlotCrop.CropId.GetValueOrDefault();
                AttachmentKind attachmentKind = !cropId.IsNullOrEmpty() && dicCapAttachmentKind.ContainsKey(cropId)
                    ? dicCapAttachmentKind[cropId] : AttachmentKind.Undefined;

                // Rule one needs no database value: only a MainPlot may use Planting. This rule
                // still fires when the species kind is Undefined.
                if (plot.PlotCrop.PVPlotKindId != (Int32)ProgicielEntitiesHelper.SystemKindsPV.PlotKind.MainPlot &&
                    plot.PlotCrop.AttachmentKind == AttachmentKind.Planting)
                {
                    br.AddError(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.EntityRef.EntityRefBase,
                        "Core.Parcels.Plot.Message.CropAttachmentKindConsistencyErrorNotMainPlot", plot.PlotCrop.CropName, plot.PlotDescription.Name);
                }

                // Rules two and three fire only when the species kind is known and is the opposite
                // of the plot's. For example, species Harvesting with plot Planting raises
                // OtherCrop, and species Planting with plot Harvesting raises Planting. A non-main
                // Planting plot whose species is Harvesting gets both the first and the second
                // error.
                if (attachmentKind == AttachmentKind.Harvesting && plot.PlotCrop.AttachmentKind == AttachmentKind.Planting)
                {
                    br.AddError(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.EntityRef.EntityRefBase,
                        "Core.Parcels.Plot.Message.CropAttachmentKindConsistencyErrorOtherCrop", plot.PlotCrop.CropName, plot.PlotDescription.Name);

                }

                if (attachmentKind == AttachmentKind.Planting && plot.PlotCrop.AttachmentKind == AttachmentKind.Harvesting)
                {
                    br.AddError(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.EntityRef.EntityRefBase,
                        "Core.Parcels.Plot.Message.CropAttachmentKindConsistencyErrorPlanting", plot.PlotCrop.CropName, plot.PlotDescription.Name);
                }
            }

            br.Merge(required);
        }

        /// <summary>
        /// Rejects any plot-to-cadastral-plot link whose worked area, rounded to the cadastral
        /// surface unit's decimals, exceeds the stored surface of that cadastral plot.
        /// </summary>
        public static void CheckCadastralPlotsWorkedArea(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase conn, BusinessResult br)
        {
            // PlotCrop is read without a null test before PlotCadastralPlots is filtered, so every
            // plot passed in must have a PlotCrop.
            var updatedPlots = plots.Where(item => item.PlotCrop.PVPlotKindId != (Int32)ProgicielEntitiesHelper.SystemKindsPV.PlotKind.Treatment).Where(item => item.PlotCadastralPlots != null).ToList();
            if (updatedPlots.Count == 0)
            {
                return;
            }
            // The HashSet de-duplicates cadastral plots shared by several links, and the threshold
            // is switched off so every requested id can be loaded. VeryLight loading is enough
            // here, because only Id and Surface are read below.
            CadastralPlotFilter filter = new CadastralPlotFilter
            {
                RespectThreshold = false,
                LoadingLevel = LoadingLevel.VeryLight,
                Ids = new HashSet<Guid>(
                    updatedPlots.SelectMany(item => item.PlotCadastralPlots).Select(item => item.CadastralPlot.Id)
                )
            };
            // Plots can carry empty link lists, which leave no id to load.
            if (filter.Ids.Count == 0)
            {
                return;
            }

            BusinessResult required = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(conn, required))
            {
                CadastralPlotCollection cadastralPlots = CadastralPlot.CadastralPlotDalService.LoadCadastralPlots(filter, session.Connection, required);
                // Without the loaded plots no comparison is possible, so the load errors are
                // merged and the session is left uncompleted.
                if (!required.IsSuccess)
                {
                    br.Merge(required);
                    return;
                }
                Dictionary<Guid, Common.Parcels.CadastralPlot.CadastralPlot> cadastralPlotIdCadastralPlotMap = cadastralPlots.ToDictionary(item => item.Id);
                // The unit is read on the same connection, cast to Connect, and its errors are
                // collected with the load errors.
                PlotKindSurfaceUnit cadastralPlotUnit = GetCadastralPlotUnit(session.Connection as Connect, required);
                foreach (Common.Parcels.Plot.Plot item in updatedPlots)
                {
                    foreach (PlotCadastralPlot plotCadastralPlot in item.PlotCadastralPlots)
                    {
                        Common.Parcels.CadastralPlot.CadastralPlot cadastralPlot;
                        // A link to a cadastral plot that was not loaded is skipped silently.
                        if (cadastralPlotIdCadastralPlotMap.TryGetValue(plotCadastralPlot.CadastralPlot.Id, out cadastralPlot))
                        {
                            decimal intendedSurface = cadastralPlot.Surface;
                            // Both sides are rounded to the unit's DecimalNumber places before
                            // comparing, so equality passes and only a strictly larger worked area
                            // fails. With two decimals, a worked area of 12.50 against a surface
                            // of 12.40 raises CadastralPlotWorkedSurfaceTooHigh.
                            if (Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Standard, plotCadastralPlot.WorkedArea, cadastralPlotUnit.DecimalNumber) > Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Standard, intendedSurface, cadastralPlotUnit.DecimalNumber))
                            {
                                br.AddError(() => plotCadastralPlot.WorkedArea, BusinessErrorKindsPV.FieldRef.Consistency,
                                    "Core.Parcels.Plot.Message.CadastralPlotWorkedSurfaceTooHigh");
                            }
                        }
                    }
                }
                session.Complete();
            }
            // Errors from the lookups are merged after the per-link errors already added to br.
            br.Merge(required);
        }

        /// <summary>
        /// Returns true only when the plot is already stored in the current domain with a FarmId
        /// different from the one on the plot. A plot not yet stored returns false.
        /// </summary>
        public static bool IsFarmChanged(Common.Parcels.Plot.Plot plot, ConnectBase connect, BusinessResult businessResult)
        {
            bool result = false;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Use data access session
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // The IF EXISTS form always returns exactly one row, 1 or 0, so the scalar has a
                // value even when no plot matches.
                string commandText = @"IF EXISTS (SELECT PV.Plot.Id
                                            FROM PV.Plot
                                            WHERE PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.Id = @PlotId
                                            AND PV.Plot.FarmId <> @FarmId)
                                    SELECT 1
                                ELSE
                                    SELECT 0;";
                using (DataAccessCommand comm = session.CreateSqlCommand(commandText))
                {
                    comm.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    comm.SetParam("@PlotId", plot.Id);
                    comm.SetParam("@FarmId", plot.PlotDescription.FarmId);

                    using (DataAccessScalarResult reader = comm.ExecuteScalar())
                    {
                        // Value is read without a null check and relies on the query always
                        // producing a row.
                        result = reader.CommandResultAsInt.Value > 0;
                    }
                }
                // The session is completed only if no error was recorded, including errors
                // recorded by the caller before this call.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Checks that data referenced by the plots still exists, one kind at a time, and stops at
        /// the first kind that adds an error. Soil analysis is the exception: missing soil analyses
        /// are cleared on the plot instead of reported.
        /// </summary>
        private BusinessResult CheckExistingData(PlotCollection plots)
        {
            BusinessResult res = new BusinessResult();
            //Harvest year
            #region CheckForExistingHarvestYear
            PlotCollection plotsWithHarvestYear = new PlotCollection(plots.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotDescription.HarvestYearId)));
            SyncPlotRuleService.CheckExistingData(plotsWithHarvestYear, plot => plot.PlotDescription.HarvestYearId,
                new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                MessageId = "Core.Parcels.Plot.Message.DeletedHarvestYearSyncMessage" }, "PV.HarvestYear", "Id", res);
            if (!res.IsSuccess)
            {
                return res;
            }
            #endregion //CheckForExistingHarvestYear

            //farm
            #region CheckForExistingFarm
            PlotCollection plotsWithFarm = new PlotCollection(plots.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotDescription.FarmId)));
            // Farm is matched on a column named FarmId, while harvest year, units, city and soil
            // analysis are matched on Id.
            SyncPlotRuleService.CheckExistingData(plotsWithFarm, plot => plot.PlotDescription.FarmId,
                                    new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                                    MessageId = "Core.Parcels.Plot.Message.DeletedFarmSyncMessage" }, "PV.Farm", "FarmId", res);
            if (!res.IsSuccess)
            {
                return res;
            }
            #endregion //CheckForExistingFarm

            //crop
            #region CheckForExistingCrop
            SyncPlotRuleService.CheckExistingData(plots, plot => plot.PlotCrop.CropId,
                                                new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                                                MessageId = "Core.Parcels.Plot.Message.DeletedCropSyncMessage" }, "PV.Crop", "CropId", res);
            if (!res.IsSuccess)
            {
                return res;
            }
            #endregion //CheckForExistingCrop

            //variety
            #region CheckForExistingCropVariety
            SyncPlotRuleService.CheckExistingData(plots, plot => plot.PlotCrop.VarietyId,
                                                new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                                                MessageId = "Core.Parcels.Plot.%Activity%.Message.DeletedVarietySyncMessage" }, "PV.Variety", "VarietyId", res);
            if (!res.IsSuccess)
            {
                return res;
            }
            #endregion //CheckForExistingCropVariety

            //surface unit
            SyncPlotRuleService.CheckExistingData(plots, plot => plot.PlotSurfaces.SurfaceUnitId,
                                                new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                                                MessageId = "Core.Parcels.Plot.Message.DeletedSurfaceUnitSyncMessage" }, "PV.Unit", "Id", DataKinds.Unit, null, res);
            if (!res.IsSuccess)
            {
                return res;
            }

            //Yield unit
            SyncPlotRuleService.CheckExistingData(plots, plot => plot.PlotCrop.YieldUnitId,
                                                new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                                                MessageId = "Core.Parcels.Plot.Message.DeletedYieldUnitSyncMessage" }, "PV.Unit", "Id", DataKinds.Unit, null, res);
            if (!res.IsSuccess)
            {
                return res;
            }

            //Residue Yield unit
            SyncPlotRuleService.CheckExistingData(plots, plot => plot.PlotCrop.ResidueYieldUnitId,
                new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                MessageId = "Core.Parcels.Plot.Message.DeletedResidueYieldUnitSyncMessage" }, "PV.Unit", "Id",
                                                DataKinds.Unit, null, res);
            if (!res.IsSuccess)
            {
                return res;
            }

            //city
            #region CheckForExistingCity
            PlotCollection plotsWithCity = new PlotCollection(plots.Where(item => !String.IsNullOrEmpty(item.PlotDescription.CityId)));
            SyncPlotRuleService.CheckExistingData(plotsWithCity, plot => new Guid(plot.PlotDescription.CityId),
                                                new SyncPlotMessageParameters { ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                                                MessageId = "Core.Parcels.Plot.Message.DeletedCitySyncMessage" }, "PV.City", "Id", res);
            if (!res.IsSuccess)
            {
                return res;
            }
            #endregion //CheckForExistingCity

            //soil analysis
            #region CheckForExistingSoilAnalysis
            CommonRuleService commonRuleService = new CommonRuleService();
            // Runs last because it changes the plots: each plot whose soil analysis is missing has
            // its SoilAnalysisId set to null. This happens only if the lookup itself succeeded.
            List<Common.Parcels.Plot.Plot> unexistingPlotSoilAnalysis = commonRuleService.GetUnexistingDataEntities(plots, plot => plot.PlotDescription.SoilAnalysisId, "PV.SoilAnalysis", "Id", DataKinds.TableProgiciel, null, res);
            if (res.IsSuccess)
            {
                foreach (Common.Parcels.Plot.Plot plot in unexistingPlotSoilAnalysis)
                {
                    plot.PlotDescription.SoilAnalysisId = null;
                }
            }
            #endregion //CheckForExistingSoilAnalysis
            // Reaching here means every earlier check passed, so res carries only what the
            // soil-analysis lookup added.
            return res;
        }
    }
}
