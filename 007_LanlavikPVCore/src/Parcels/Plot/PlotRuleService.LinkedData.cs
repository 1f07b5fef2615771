/*
 * Applies business rules to plots against database data. CheckLinkedData verifies that a plot's
 * soil analysis, islet, previous plot and associated PAC plot still exist and belong to a matching
 * farm, and records a sync warning on each plot that fails. CheckFertiCalcNeed compares a plot
 * with its stored row to decide whether a fertilisation recalculation warning is due.
 * InitializePlot and CalculatePlotDates build a linked plot from its main plot. CheckPlots runs a
 * sequence of consistency checks and PAC numbering inside one data access session, with
 * GeneratePACNumber and GetNextPACNumber handing out PAC numbers per islet.
 */
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Sync;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    ///  Classe des règles métier relatifs à la parcelle.
    /// </summary>
    public partial class PlotRuleService
    {
        #region Méthodes

        /// <summary>
        /// Contrôle des données liées aux parcelles
        /// </summary>
        /// <param name="plots">Les parcelles sur lesquelles il faut contrôler les données liées</param>
        /// <param name="businessResult">Le BusinessResult contenant les erreurs trouvées</param>
        public void CheckLinkedData(PlotCollection plots, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plots, nameof(plots));
            // When no result is supplied, a local one is created so the checks can still run, but
            // the caller then has no access to the warnings it collects.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // An empty collection has nothing to look up, so it returns before any database query
            // is made.
            if (!plots.Any())
            {
                return;
            }

            // CheckExistingData returns its own result, which is merged into the shared result. A
            // failure there stops every later check, because the farm lookups below depend on
            // those references being present.
            businessResult.Merge(CheckExistingData(plots));
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // Plots that already carry a DescriptionDataDeleted warning are removed from the farm
            // comparison. Their references are gone, so looking them up would find no farm, and
            // the plot would get a second warning of the same kind.
            PlotCollection plotsToCheck = new PlotCollection(plots);
            List<Guid> plotIdsWithWarning = PlotHelperService.GetWarningPlotIds(BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted, businessResult);
            if (plotIdsWithWarning.Any())
            {
                plotsToCheck = new PlotCollection(plots.Where(item => !plotIdsWithWarning.Contains(item.Id)));
            }

            // Sol
            Dictionary<Guid, Guid> soilAnalysisFarmIds = ThirdDalService.GetFarmGroupIds(plotsToCheck.Where(item => !item.PlotDescription.SoilAnalysisId.IsNullOrEmpty()).Select(item => item.PlotDescription.SoilAnalysisId.Value).Distinct().ToList(), "PV.SoilAnalysis", "Id", false, null, businessResult);
            // Farms are mapped to a group id in the same way as soil analyses, so the comparison
            // is made at group level. A soil analysis from another farm of the same group still
            // matches.
            Dictionary<Guid, Guid> farmIds = ThirdDalService.GetFarmGroupIds(plotsToCheck.Select(item => item.PlotDescription.FarmId).Distinct().ToList(), "PV.Farm", nameof(PlotDescription.FarmId), false, null, businessResult);
            // A failed lookup leaves the dictionaries incomplete, and the indexing in the loop
            // below would then fail, so the method stops here.
            if (!businessResult.IsSuccess)
            {
                return;
            }
            foreach (Common.Parcels.Plot.Plot plot in plotsToCheck.Where(item => !item.PlotDescription.SoilAnalysisId.IsNullOrEmpty()))
            {
                // Both lookups index directly into the dictionaries. This relies on
                // GetFarmGroupIds having returned an entry for every id it was given.
                Guid soilAnalysisFarmId = soilAnalysisFarmIds[plot.PlotDescription.SoilAnalysisId.Value];
                Guid farmId = farmIds[plot.PlotDescription.FarmId];

                // For example, a soil analysis whose farm maps to group G1, on a plot whose farm
                // maps to group G2, produces a DeletedSoilAnalysisSyncMessage warning for that
                // plot.
                if (soilAnalysisFarmId != farmId)
                {
                    this.SyncPlotRuleService.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters()
                    {
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                        MessageId = "Core.Parcels.Plot.Message.DeletedSoilAnalysisSyncMessage",
                    }, null, businessResult);
                }
            }

            // Ilot
            this.SyncPlotRuleService.CheckExistingData(plots: plots,
                                                        columnValueGetter: (plot => plot.PlotDescription.IsletId),
                                                        syncPlotMessageParameters: new SyncPlotMessageParameters()
                                                        {
                                                            ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                            MessageId = "Core.Parcels.Plot.Message.DeletedIsletSyncMessage"
                                                        },
                                                        schemaName: "PV.Islet",
                                                        columnName: "Id", businessResult: businessResult);
            // The islet existence check runs on every plot, not only on the filtered set, and it
            // stops the method if it fails.
            if (!businessResult.IsSuccess)
            {
                return;
            }
            // The exclusion list is rebuilt from the full collection because the islet check may
            // have added new DescriptionDataDeleted warnings. A deleted islet must not reach the
            // farm lookup below.
            plotsToCheck = new PlotCollection(plots);
            plotIdsWithWarning = PlotHelperService.GetWarningPlotIds(BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted, businessResult);
            if (plotIdsWithWarning?.Count > 0)
            {
                plotsToCheck = new PlotCollection(plots.Where(item => !plotIdsWithWarning.Contains(item.Id)));
            }
            // Unlike the soil analysis check, this one uses GetFarmIds rather than group ids. The
            // islet's own farm must therefore equal the plot's FarmId exactly.
            Dictionary<Guid, Guid> isletFarmIds = ThirdDalService.GetFarmIds(plotsToCheck.Where(item => !item.PlotDescription.IsletId.IsNullOrEmpty()).Select(item => item.PlotDescription.IsletId.Value).Distinct().ToList(), "PV.Islet", "Id", null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return;
            }
            foreach (Common.Parcels.Plot.Plot plot in plotsToCheck.Where(item => !item.PlotDescription.IsletId.IsNullOrEmpty()))
            {
                // A plot whose islet belongs to another farm gets the same deleted islet message
                // as a plot whose islet no longer exists.
                if (isletFarmIds[plot.PlotDescription.IsletId.Value] != plot.PlotDescription.FarmId)
                {
                    this.SyncPlotRuleService.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters()
                    {
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                        MessageId = "Core.Parcels.Plot.Message.DeletedIsletSyncMessage",
                    }, null, businessResult);
                }
            }

            // Lien vers PlotPrevious
            PlotCollection plotsToCheckForPPC = new PlotCollection();
            // A previous plot that is in the same batch needs no database check. For example, if
            // B.PreviousPlotId is A.Id and A is in plots, B is skipped, while C pointing to an id
            // outside the batch is added for checking.
            foreach (Common.Parcels.Plot.Plot currentPlot in plots)
            {
                if (!(currentPlot.PlotDescription.PreviousPlotId.IsNullOrEmpty()))
                {
                    // The list of ids is projected again for each plot, so the cost grows with the
                    // square of the batch size.
                    if (!plots.Select(item => item.Id).Contains(currentPlot.PlotDescription.PreviousPlotId.Value))
                    {
                        plotsToCheckForPPC.Add(currentPlot);
                    }
                }
            }

            // Only plots whose previous plot lies outside the batch are checked against PV.Plot
            // ids.
            this.SyncPlotRuleService.CheckExistingData(plots: plotsToCheckForPPC,
                                                       columnValueGetter: (plot => plot.PlotDescription.PreviousPlotId),
                                                       syncPlotMessageParameters: new SyncPlotMessageParameters()
                                                       {
                                                           ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                           MessageId = "Core.Parcels.Plot.Message.DeletedPreviousPlotSyncMessage"
                                                       },
                                                        schemaName: "PV.Plot", columnName: "Id", businessResult: businessResult);
            // A failure here skips the associated PAC plot check. When the check succeeds, the PAC
            // plot check runs on every plot, and plots without PlotPAC yield a null value through
            // the null-conditional getter.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // Lien vers AssociatedPlot PAC
            this.SyncPlotRuleService.CheckExistingData(plots,
                                                       columnValueGetter: (plot => plot.PlotPAC?.PACAssociatedPlotSpecificationId),
                                                       syncPlotMessageParameters: new SyncPlotMessageParameters()
                                                       {
                                                           ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                                                           MessageId = "Core.Parcels.Plot.Message.DeletedAssociatedPlotPACIdSyncMessage"
                                                       }, schemaName: "PV.Plot", columnName: "Id", businessResult);
        }

        /// <summary>
        /// Contrôle qu'un calcul Ferti n'est pas nécessaire pour la parcelle passée en paramètre
        /// </summary>
        /// <param name="plot">La parcelle objet du calcul Ferti</param>
        /// <returns>Le résultat du BusinessResult contenant un éventuel warning si une calcul Ferti est nécessaire</returns>
        public static BusinessResult CheckFertiCalcNeed(Common.Parcels.Plot.Plot plot)
        {
            // A null plot fails the parameter check before any connection is opened.
            ParameterHelper.CheckNullParameter(plot, nameof(plot));
            BusinessResult businessResult = new BusinessResult();

            // The query returns 1 when the stored row with this id in the current domain differs
            // from the plot in any of three ways: a changed crop; the same non-null crop with a
            // changed soil kind; or a changed surface. SQL <> yields unknown with NULL, which is
            // why explicit IS NULL branches catch the cases where a value is added or removed. A
            // plot that has no stored row yet returns 0 and gets no warning.
            string query = @"
IF EXISTS(
    SELECT PV.Plot.Id
    FROM PV.Plot
    WHERE PV.Plot.Id = @Id
        AND PV.Plot.DomainId = @DomainId 
        AND (
                /* Conditions sur la culture */
                ( 
                    (PV.Plot.CropId IS NULL AND NOT @CropId IS NULL) -- Parcelle sans culture va avoir une culture affectée
                    OR (NOT PV.Plot.CropId IS NULL AND @CropId IS NULL) -- Parcelle avec culture ne va plus avoir de culture
                    OR (PV.Plot.CropId <> @CropId)	-- Culture change
                )

                /* Conditions sur le type de sol */
                OR (
                    NOT PV.Plot.CropId IS NULL -- Parcelle a une culture
                    AND PV.Plot.CropId = @CropId -- La culture reste identique
                    AND (
                        (PV.Plot.SoilKindId IS NULL AND NOT @SoilKindId IS NULL) -- Parcelle sans type de sol va avoir un type de sol affecté
                        OR (NOT PV.Plot.SoilKindId IS NULL AND @SoilKindId IS NULL) -- Parcelle avec type de sol ne va plus avoir de type de sol
                        OR (PV.Plot.SoilKindId <> @SoilKindId) -- Type de sol change
                    )                
                )

                /* Condition sur la surface */
                OR PV.Plot.Surface <> @Surface
            )
    )
    SELECT 1
ELSE
    SELECT 0;";
            // The connection is opened here and released by the using block once the query has run
            // or failed.
            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        // Besides the plot's own id, the domain id parameter restricts the match
                        // to the domain's row.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plot.Id));
                        // Crop and soil kind are passed as nullable parameters, so a missing value
                        // reaches SQL as NULL for the IS NULL branches.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", plot.PlotCrop.CropId));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId", plot.PlotDescription.SoilKindId));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Surface", plot.PlotSurfaces.Surface));

                        // Both SELECT 1 and SELECT 0 produce an int literal, so the scalar can be
                        // unboxed directly to int.
                        if ((int)command.ExecuteScalar() == 1)
                        {
                            // The plot id is passed as the message argument, so the warning names
                            // the plot concerned.
                            businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForPlot, "Core.Parcels.Plot.Message.FertiCalcNeededWarning", new object[] { plot.Id.ToString() }); ;
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    // SQL errors are turned into entries in the returned result instead of being
                    // thrown. Any other exception type is not caught here.
                    new SqlDataExceptionHandlerPlot().Analyze(ex, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Initialisation des propriétés de la parcelle qui sont reprises de la parcelle parent
        /// </summary>
        /// <param name="linkedPlot">La parcelle dont il faut initialiser les valeurs</param>
        /// <param name="mainPlot">La parcelle dont on initialise la parcelle enfant</param>
        /// <param name="pvPlotKind">La nature de la parcelle liée à la parcelle parent</param>
        public void InitializePlot(Common.Parcels.Plot.Plot linkedPlot, Common.Parcels.Plot.Plot mainPlot, Common.Parcels.Plot.PVPlotKinds pvPlotKind)
        {
            PlotRule plotRule = new PlotRule();
            InitPlotParameters initPlotParameters = new InitPlotParameters();
            // This result only collects the outcome of the two lookups below. It is neither
            // returned nor checked.
            BusinessResult businessResult = new BusinessResult();

            FunctionManager functionManager = new PlotHelperService().GetFunctionManager(null, businessResult);
            LookupHarvestYear harvestYear = LoadListService.GetHarvestYear(mainPlot.PlotDescription.HarvestYearId, new Dictionary<Guid, LookupHarvestYear>(), null, businessResult);
            // PAC management requires a right other than NONE on function "138", and it is always
            // off for aqua crop and undersown plots, whatever that right is.
            initPlotParameters.IsPACManaged = (functionManager.GetFunction("138").RightType != RightType.NONE && pvPlotKind != PVPlotKinds.AquaCropPlot && pvPlotKind != PVPlotKinds.UndersownPlot);
            initPlotParameters.IsPERManaged = (functionManager.GetFunction("275").RightType != RightType.NONE);
            // Crop cycle handling follows the right on function "305", but it is switched off for
            // IPErrorLinked plots.
            initPlotParameters.HaveCropCyle = (functionManager.GetFunction("305").RightType != RightType.NONE && pvPlotKind != PVPlotKinds.IPErrorLinked);
            initPlotParameters.PVPlotKind = pvPlotKind;
            initPlotParameters.FarmId = mainPlot.PlotDescription.FarmId;
            initPlotParameters.HarvestYear = harvestYear.YearId;
            initPlotParameters.SurfaceUnitId = mainPlot.PlotSurfaces.SurfaceUnitId;
            // SIEX management is on only when the solution country code equals FR.
            initPlotParameters.IsSIEXManaged = FunctionManagerServerHelper.GetSolutionCountryCode() == Lanlavik.Resources.CountryCode.FR.ToString();

            // Defaults are applied first. The copies from the main plot follow, so they take
            // precedence over any default set for the same fields.
            plotRule.InitializeDefaultValues(linkedPlot, initPlotParameters);

            // The linked plot is attached to the main plot by id, with
            // AttachmentKind.LinkedToPlot.
            linkedPlot.PlotCrop.MainPlotId = mainPlot.Id;
            linkedPlot.PlotCrop.AttachmentKind = AttachmentKind.LinkedToPlot;
            linkedPlot.PlotDescription.IsletId = mainPlot.PlotDescription.IsletId;
            linkedPlot.PlotDescription.CityId = mainPlot.PlotDescription.CityId;
            // The linked plot shares the main plot's islet, city, name, soil data, surfaces,
            // harvest year and spreading settings.
            linkedPlot.PlotDescription.Name = mainPlot.PlotDescription.Name;
            linkedPlot.PlotDescription.SoilAnalysisId = mainPlot.PlotDescription.SoilAnalysisId;
            linkedPlot.PlotDescription.SoilKindId = mainPlot.PlotDescription.SoilKindId;
            linkedPlot.PlotSurfaces.Surface = mainPlot.PlotSurfaces.Surface;
            linkedPlot.PlotSurfaces.PlanSurface = mainPlot.PlotSurfaces.PlanSurface;
            linkedPlot.PlotDescription.HarvestYearId = mainPlot.PlotDescription.HarvestYearId;
            linkedPlot.PlotSurfaces.PlotSPESpreadingSurfaces = mainPlot.PlotSurfaces.PlotSPESpreadingSurfaces;
            linkedPlot.PlotSurfaces.PlotZNTSpreadingSurfaces = mainPlot.PlotSurfaces.PlotZNTSpreadingSurfaces;
            linkedPlot.PlotSurfaces.ZntReductionAqua = mainPlot.PlotSurfaces.ZntReductionAqua;
            linkedPlot.PlotSurfaces.ZntReductionResident = mainPlot.PlotSurfaces.ZntReductionResident;

            // A linked plot gets its own new map object id only when the main plot has one and the
            // linked plot is not undersown.
            if (mainPlot.MapObjectId != Guid.Empty && pvPlotKind != PVPlotKinds.UndersownPlot)
            {
                linkedPlot.MapObjectId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Calcul des dates des parcelles (Sémis, récoltes, destructions)
        /// </summary>
        /// <param name="linkedPlot">La parcelle liée</param>
        /// <param name="mainPlot">La parcelle principale</param>
        /// <param name="businessResult">Le business result</param>
        public static void CalculatePlotDates(Common.Parcels.Plot.Plot linkedPlot, Common.Parcels.Plot.Plot mainPlot, BusinessResult businessResult)
        {
            // cropName stays null when the linked plot has no crop, and it is passed on as null to
            // the final date calculation.
            LookupCrop cropName = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            if (linkedPlot.PlotCrop.CropId != null)
            {
                LookupCropFilter filter = new LookupCropFilter()
                {
                    LoadingLevel = LoadingLevel.Flat,
                    DataKinds = DataKinds.DataToLoad,
                    CropInfoLevels = LookupCropInfoLevels.ReferenceCultureName,
                    IdsToLoad = new HashSet<Guid>()
                    {
                        linkedPlot.PlotCrop.CropId.Value
                    }
                };
                LoadListService loadListService = new LoadListService();
                // The crop load returns its own result, which is merged into the caller's
                // businessResult.
                cropName = loadListService.LoadCrops(filter, null, out BusinessResult cropResult).FirstOrDefault();
                businessResult.Merge(cropResult);
            }

            //Reprise des dates de semis, récolte et destruction en fonction des parcelles liées existantes.
            DateTime originalSowingDate = mainPlot.PlotCrop.SowingDate.HasValue ? mainPlot.PlotCrop.SowingDate.Value : mainPlot.PlotCrop.EstimatedSowingDate.Value;

            // Loads the plots already linked to the main plot in its cycle, with their crop data
            // only, since only their dates and kind are read below.
            PlotCollection linkedPlots = new PlotDalService().LoadCyclePlotsLinked(new HashSet<Guid>()
            {
                mainPlot.Id
            }, infoLevels: PlotInfoLevels.PlotCrop, businessResult: businessResult);
            // Violations from the crop load or the cycle load stop the method before any date is
            // changed on linkedPlot.
            if (businessResult.HasViolations())
            {
                return;
            }

            // Each date uses the actual value when present and otherwise the estimated one. One of
            // the two must be set on every plot read here, or .Value throws
            // InvalidOperationException.
            DateTime sowingDate = originalSowingDate;
            DateTime harvestingDate = mainPlot.PlotCrop.HarvestingDate.HasValue ? mainPlot.PlotCrop.HarvestingDate.Value : mainPlot.PlotCrop.EstimatedHarvestingDate.Value;
            if (linkedPlots != null)
            {
                // Sowing is pulled back to the earliest date over all linked plots, while harvest
                // is pushed forward only by replacement, aqua crop and undersown plots. For
                // example, with main sowing on 10 March and harvest on 20 July, a replacement plot
                // harvested on 5 August moves the harvest to 5 August.
                foreach (Common.Parcels.Plot.Plot plot in linkedPlots)
                {
                    DateTime linkedPlotSowingDate = plot.PlotCrop.SowingDate.HasValue ? plot.PlotCrop.SowingDate.Value : plot.PlotCrop.EstimatedSowingDate.Value;
                    if (linkedPlotSowingDate < sowingDate)
                    {
                        sowingDate = linkedPlotSowingDate;
                    }

                    DateTime linkedPlotHarvestingDate;
                    if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.ReplacementPlot)
                    {
                        linkedPlotHarvestingDate = plot.PlotCrop.HarvestingDate.HasValue ? plot.PlotCrop.HarvestingDate.Value : plot.PlotCrop.EstimatedHarvestingDate.Value;
                        if (linkedPlotHarvestingDate > harvestingDate)
                        {
                            harvestingDate = linkedPlotHarvestingDate;
                        }
                    }
                    else if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.AquaCropPlot || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.UndersownPlot)
                    {
                        // For aqua crop and undersown plots, the destruction date stands in for
                        // harvest. An aqua crop destroyed on 1 September would then move the
                        // harvest date to 1 September.
                        linkedPlotHarvestingDate = plot.PlotCrop.DestructionDate.HasValue ? plot.PlotCrop.DestructionDate.Value : plot.PlotCrop.EstimatedDestructionDate.Value;
                        if (linkedPlotHarvestingDate > harvestingDate)
                        {
                            harvestingDate = linkedPlotHarvestingDate;
                        }
                    }
                }
            }

            // The harvest year is looked up from the main plot, and the final calculation runs
            // only if no violation has been recorded so far.
            LookupHarvestYear harvestYear = LoadListService.GetHarvestYear(mainPlot.PlotDescription.HarvestYearId, new Dictionary<Guid, LookupHarvestYear>(), null, businessResult);
            if (!businessResult.HasViolations())
            {
                int harvestYearId = harvestYear.YearId;
                // Both the main plot's own sowing date and the widened sowing and harvest range
                // are passed on, together with the country code.
                new PlotRule().CalculatePlotDates(linkedPlot, cropName, originalSowingDate, sowingDate, harvestingDate, harvestYearId, FunctionManagerServerHelper.GetSolutionCountryCode());
            }
        }

        /// <summary>
        /// Contrôle de la date de destruction des parcelles.
        /// </summary>
        /// <param name="plots"> Les parcelles </param>
        /// <param name="conn"> Connexion </param>
        /// <returns> Le résultat du contrôle. </returns>
        public static BusinessResult CheckPlotDestructionDate(IList<Common.Parcels.Plot.Plot> plots, ConnectBase conn)
        {
            // The reset runs on the caller's connection and collects its findings into a fresh
            // result, which is returned so the caller can merge it.
            ResetPlotDestructionDate resetPlotDestructionDate = new ResetPlotDestructionDate()
            {
                Conn = conn,
                Br = new BusinessResult()
            };

            resetPlotDestructionDate.Execute(plots);

            return resetPlotDestructionDate.Br;
        }

        /// <summary>
        /// Vérification d'une parcelle au niveau métier.
        /// </summary>
        /// <param name="plots"> La parcelle à vérifier.</param>
        /// <param name="isGroupedPlot"> Indique s'il s'agit d'un regroupement de parcelle.</param>
        /// <param name="isAdded"> Indique si la parcelle est juste ajoutée.</param>
        /// <param name="conn"> La connexion.</param>
        /// <param name="businessResult"> Le résultat.</param>
        public static void CheckPlots(IList<Common.Parcels.Plot.Plot> plots, bool isGroupedPlot, bool isAdded, ConnectBase conn, BusinessResult businessResult)
        {
            // When no result is supplied, a local one is used, and the caller cannot see the
            // findings.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // All checks share one session built on the given connection and result.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, businessResult))
            {
                // The EDI code, external id and traceability code unicity checks are skipped for
                // grouped plots.
                if (!isGroupedPlot)
                {
                    CheckEdiCodeUnicity(plots, session.Connection, businessResult);
                    CheckExternalIdUnicity(plots, session.Connection, businessResult);
                    CheckTraceabilityCodeUnicity(plots, session.Connection, businessResult);
                }

                // The checks on botanical species and surface unit changes apply only to plots
                // that already exist. A newly added plot has no harvest or action to conflict
                // with.
                if (!isAdded)
                {
                    CheckBotanicalSpeciesChangeHavingHarvest(plots, session.Connection, businessResult);
                    CheckSurfaceUnitChangeHavingAction(plots, session.Connection, businessResult);
                }

                CheckUndersownPlotUnicity(plots, session.Connection, businessResult);
                CheckCadastralPlotsWorkedArea(plots, session.Connection, businessResult);
                CheckAttachmentKind(plots, session.Connection, businessResult);
                // isGroupedPlot is passed as overrideDuplicate, so for grouped plots, PAC numbers
                // that are duplicated are cleared and handed out again.
                GeneratePACNumber(plots, session.Connection, businessResult, isGroupedPlot);
                // Only plots that carry PAC data take part in the associated PAC plot check.
                CheckPacAssociatedPlot(plots.Where(item => item.PlotPAC != null), session.Connection, businessResult);
                CheckCropWithoutYieldUnits(plots, businessResult);
                CheckUndersownWithoutCrops(plots, businessResult);
                CheckIsletHarvestYear(plots, session.Connection, businessResult);

                // These two checks return their own results, which are merged instead of being
                // written to the shared result directly.
                businessResult.Merge(CheckCharacteristics(plots, session.Connection));
                businessResult.Merge(CheckPlotDestructionDate(plots, session.Connection));

                // The session is marked complete only when every check above has returned. An
                // exception thrown earlier skips this call.
                session.Complete();
            }
        }

        /// <summary>
        /// Attribue des numéros PAC à la liste des parcelles donnée.
        /// </summary>
        /// <param name="overrideDuplicate">Lors de l'import du fichier PIEGE, certaines parcelles ont le numéro PAC de la parcelle liée, ce qui empêche de calculer les numéros PACs manquants. Le paramètre true permet d'ignorer les numéros PAC déjà attribués même si ce sont des numéros PAC valides.</param>
        public static void GeneratePACNumber(IList<Common.Parcels.Plot.Plot> plots, ConnectBase conn, BusinessResult businessResult, bool overrideDuplicate)
        {
            // Plots are numbered one by one, and each new number is stored on its plot in the
            // list. That list is handed to GetNextPACNumber for every later plot, so two new plots
            // on the same islet get different numbers.
            foreach (Common.Parcels.Plot.Plot plot in plots)
            {
                // Only main plots with PAC data and an islet are numbered. Every other plot keeps
                // its PAC number unchanged.
                if (plot.PlotPAC != null && plot.PlotCrop?.PVPlotKindId == (int)PVPlotKinds.MainPlot && plot.PlotDescription?.IsletId != null)
                {
                    // An existing number is cleared only when override is requested and
                    // IsPlotPACNumberDuplicated reports a duplicate. Without override, any
                    // existing number is kept.
                    if (plot.PlotPAC.PACNumber != null && overrideDuplicate && IsPlotPACNumberDuplicated(plot, plots, conn))
                    {
                        plot.PlotPAC.PACNumber = null;
                    }
                    if (plot.PlotPAC.PACNumber == null)
                    {
                        // A separate result lets the success of this one lookup decide whether the
                        // number is assigned, while its messages still reach the caller's result.
                        BusinessResult result = new BusinessResult();
                        int nextPacNumber = GetNextPACNumber(plot.PlotDescription.IsletId.Value, plot.PlotDescription.FarmId, plot.Id, plots, conn, result);
                        businessResult.Merge(result);
                        if (result.IsSuccess)
                        {
                            plot.PlotPAC.PACNumber = nextPacNumber;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retourne le prochain numéro PAC disponible pour l'îlot donné.
        /// </summary>
        public static int GetNextPACNumber(Guid isletId, Guid farmId, Guid? modifyingPlotId, IEnumerable<Common.Parcels.Plot.Plot> otherPlotsToUpdate, ConnectBase conn, BusinessResult br)
        {
            // Gathers the PAC numbers already held by the other batch plots on the same islet,
            // leaving out the plot being numbered. Plots without PAC data contribute null entries.
            List<int?> pacNumbers = otherPlotsToUpdate.Where(x => x.PlotDescription.IsletId.IsEqual(isletId) && !x.Id.IsEqual(modifyingPlotId)).Select(x => x.PlotPAC?.PACNumber).ToList();
            // The overload that takes this list of numbers, along with the islet, farm and
            // connection, computes the next free number.
            return GetNextPACNumber(isletId, farmId, modifyingPlotId, pacNumbers, conn, br);
        }

        #endregion Méthodes
    }
}
