/*
 * Imports plots and supports the import wizard with farming-kind associations and lookups of a
 * harvest year, a farm PAC number and a farm SIRET. Each lookup runs one domain-scoped scalar
 * query in a new transaction scope and reports a missing row as NotExistError. ImportPlots takes
 * the added plots one at a time. For each it fills default yield units from a crop list loaded
 * once, aligns the plot on its main plot, runs the plot rules, creates any pending islet and then
 * saves the plot. A failing plot removes its whole main-plot group from addedPlots, and updated
 * plots are then handed to UpdatePlots, with all results merged into one BusinessResult.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;


namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    public partial class ImportService : Lanlavik.ServiceModel.ServiceBase, IImportService
    {
        /// <summary>
        /// Save the associations between the imported farming kind names and the farming kinds
        /// </summary>
        /// <param name="associations">List farming kind to be import</param>
        /// <param name="importId">Import id</param>
        /// <param name="businessResult">Business result during treatment</param>
        public void SaveFarmingKindsAssociations(List<FarmingKindRecognition> associations, Guid importId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(associations, "associations");
            ParameterHelper.CheckNullParameter(importId, "importId");
            if (associations.Count > 0)
            {
                foreach (FarmingKindRecognition association in associations)
                {
                    // Entries without a chosen farming kind are skipped, so only matched names are
                    // saved; an empty list saves nothing and leaves businessResult without
                    // violations.
                    if (association.BusinessId == null) continue;
                    // The saved value is the farming kind id cast to int and formatted as text,
                    // keyed by the imported name under VAR_FARMINGKIND_NAME; violations land in
                    // the shared businessResult and do not stop the loop.
                    IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_FARMINGKIND_NAME", association.Name } }, association.AssociationId, ((int)association.BusinessId.Value).ToString(System.Globalization.CultureInfo.CurrentCulture), Concept.FarmingKind, importId, businessResult, new IEFilter());
                }
            }
        }

        /// <summary>
        /// Retrieve the harvest year name from its id
        /// </summary>
        /// <param name="harvestYearId">Id of HarvestYear</param>
        /// <param name="businessResult">Object to return violations</param>
        /// <returns>HarvestYearName</returns>
        public int LoadHarvestYearName(Guid harvestYearId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");
            businessResult = new BusinessResult();
            // Stays 0 when the row is missing or the value is not an integer, because TryParse
            // writes 0 when it fails.
            int harvestYearName = 0;
            // Each lookup runs in its own RequiresNew scope, so it does not join a transaction the
            // caller may hold; the scope is completed only when a value is found, otherwise it is
            // disposed uncompleted.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (var connect = new Connect())
            {
                connect.Open();

                const string sql =
                    @"SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId AND DomainId = @DomainId;";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());;
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                        // A missing row gives a null scalar, which Convert.ToString turns into an
                        // empty string, so TryParse fails and NotExistError is added; a stored
                        // YearId of 12 parses and is returned as 12.
                        if (Int32.TryParse(Convert.ToString(cmd.ExecuteScalar()), out harvestYearName)) scope.Complete();
                        else businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError);
                    }
                }
                catch (SqlException sqlEx)
                {
                    // SQL errors become violations through the harvest-year handler, and 0 is
                    // returned, the same value as a year that was not found, so callers must read
                    // businessResult to tell them apart.
                    new SqlDataExceptionHandlerHarvestYear().Analyze(sqlEx, businessResult);
                    return 0;
                }
            }
            return harvestYearName;
        }

        /// <summary>
        /// Retrieve the farm pac number for the farm id
        /// </summary>
        /// <param name="farmId">Id of the farm</param>
        /// <param name="businessResult">Object to return violations</param>
        /// <returns>Farm PAC number</returns>
        public string LoadPacageNumber(Guid farmId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            businessResult = new BusinessResult();
            string pacageNumber;
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (var connect = new Connect())
            {
                connect.Open();

                // The PAC number is read from PV.Farm by FarmId, limited to the current domain.
                const string sql =
                    @"SELECT PACIdentification FROM PV.Farm WHERE FarmId = @FarmId AND DomainId = @DomainId;";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        // When no farm matches, the result is the empty string rather than null,
                        // and NotExistError is added.
                        pacageNumber = Convert.ToString(cmd.ExecuteScalar());
                        if (!string.IsNullOrEmpty(pacageNumber)) scope.Complete();
                        else businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError);
                    }
                }
                catch (SqlException sqlEx)
                {
                    new SqlDataExceptionHandlerFarm().Analyze(sqlEx, businessResult);
                    // Null is returned only on an SqlException, which separates an SQL failure
                    // from a farm that was not found.
                    return null;
                }
            }
            return pacageNumber;
        }

        /// <summary>
        /// Retrieve the farm siret number for the farm id
        /// </summary>
        /// <param name="farmId">Id of the farm</param>
        /// <param name="businessResult">Object to return violations</param>
        /// <returns>Farm SIRET number</returns>
        public string LoadFarmSiret(Guid farmId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            businessResult = new BusinessResult();
            string id = String.Empty;
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (var connect = new Connect())
            {
                connect.Open();

                // The SIRET comes from PV.Third, so farmId is matched against the third-party Id
                // column here, not against PV.Farm.
                const string sql =
                    @"SELECT PV.Third.NationalIdentification FROM PV.Third WHERE PV.Third.Id = @FarmId AND DomainId = @DomainId;";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));

                        id = Convert.ToString(cmd.ExecuteScalar());
                        if (!string.IsNullOrEmpty(id)) scope.Complete();
                        else businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError);
                    }
                }
                catch (SqlException sqlEx)
                {
                    // Uses the same farm handler as LoadPacageNumber; null again marks an SQL
                    // failure, while a missing row yields an empty string plus NotExistError.
                    new SqlDataExceptionHandlerFarm().Analyze(sqlEx, businessResult);
                    return null;
                }
            }
            return id;
        }

        /// <summary>
        /// The view calls this method to import the plots
        /// </summary>
        /// <param name="addedPlots">The list of new plots</param>
        /// <param name="addedMapObjects">The list of new map objects</param>
        /// <param name="updatedPlots">The list of updated plots</param>
        /// <param name="updatedMapObjects">The list of updated map objects</param>
        /// <param name="isletToCreate">The list of islet to create</param>
        /// <param name="functions">The user's rights</param>
        /// <param name="reallyImported">The number of really imported plots</param>
        /// <param name="reallyUpdated">The number of really updated plots</param>
        /// <param name="isletCreatedIds">The created islets id list</param>
        /// <returns>Return the businessResult</returns>
        public BusinessResult ImportPlots(List<Plot> addedPlots, List<PVMapObject> addedMapObjects, List<Plot> updatedPlots, List<PVMapObject> updatedMapObjects, List<Islet> isletToCreate, List<FunctionPV> functions, out int reallyImported, out int reallyUpdated, out List<Guid> isletCreatedIds)
        {
            var businessResult = new BusinessResult();
            var isletDalService = new IsletDalService();
            var rule = new PlotRule();
            reallyImported = 0;
            reallyUpdated = 0;
            // One load result is shared by both sheet lookups and merged into businessResult after
            // each of them.
            var businessResultLoad = new BusinessResult();
            // Both sheet ids start empty, so the Guid.Empty tests below always load them whenever
            // their branch is entered.
            Guid parcellarySheetId = Guid.Empty;
            Guid declaredSheetId = Guid.Empty;
            isletCreatedIds = new List<Guid>();

            // The island map sheet is loaded only when islets have to be created, since AddIslets
            // is its only user here.
            if (isletToCreate.Count > 0 && declaredSheetId == Guid.Empty)
            {
                declaredSheetId = SheetDalService.LoadSheetId(Concept.IslandMap, businessResultLoad);
                businessResult.Merge(businessResultLoad);
            }

            PVMapObject mapObject;
            // Computed once and passed to every UpdatePlot call; true when functions grant either
            // creation or add-from-referential on right code 31.
            var userCanCreateFourth = FunctionManagerHelper.IsRightTypeCreation(functions, "31") ||
                                      FunctionManagerHelper.IsRightTypeAddFromReferential(functions, "31");


            if (!EnumerableHelper.IsNullOrEmpty(addedPlots))
            {
                BusinessResult checkCropCropVariety;
                // Crop/variety link problems are collected here but merged only at the end or on
                // the early return, so by themselves they block no plot.
                CheckLinkBetweenCropAndVariety(addedPlots, out checkCropCropVariety);
                if (parcellarySheetId == Guid.Empty)
                {
                    parcellarySheetId = SheetDalService.LoadSheetId(Concept.ParcellaryMap, businessResultLoad);
                    businessResult.Merge(businessResultLoad);
                }

                // At this point businessResult can only hold sheet-lookup violations; if either
                // lookup failed, nothing is imported and UpdatePlots is not reached either.
                if (businessResult.HasViolations())
                {
                    businessResult.Merge(checkCropCropVariety);
                    return businessResult;
                }

                var filter = new LookupCropFilter
                {
                    LoadingLevel = LoadingLevel.Detail,
                    CropInfoLevels = LookupCropInfoLevels.Unit,
                    DataKinds = DataKinds.Enabled,
                    DisplayAllOnList = true
                };
                BusinessResult listCropBusinessResult;
                // The crop list is loaded once and passed by ref to the default-unit helpers for
                // every plot, instead of being queried per plot.
                LookupCropCollection cropList = new LoadListService().LoadCrops(filter, null, out listCropBusinessResult);
                businessResult.Merge(listCropBusinessResult);

                for (int i = 0; i < addedPlots.Count; i++)
                {
                    // ReSharper disable once AccessToModifiedClosure
                    Plot plotToAdd = addedPlots[i];
                    // Violations are kept per plot, so one plot's failure drives the removal and
                    // reporting below without touching the other plots.
                    var businessResultFilters = new BusinessResult();
                    var businessResultOtherChecks = new BusinessResult();
                    mapObject = null;

                    //Modification de l'unité de la quantité d'objectif et de l'unité d'exportation de la quantité des résidus selon la culture liée

                    businessResultFilters.Merge(ManageDefaultObjectiveYieldAndYieldUnit(plotToAdd, ref cropList));
                    // Residue defaults are applied only when the objective defaults produced no
                    // violations.
                    if (!businessResultFilters.HasViolations()) businessResultFilters.Merge(ManageDefaultResidueYieldAndResidueYieldUnit(plotToAdd, ref cropList));

                    if (!businessResultFilters.HasViolations())
                    {
                        // A map object is picked only for a plot that is its own main plot and
                        // whose MapObjectId appears in addedMapObjects; linked plots pass null.
                        if ((addedMapObjects != null) && (plotToAdd.PlotCrop.MainPlotId == plotToAdd.Id) && !plotToAdd.MapObjectId.IsNullOrEmpty() &&
                            (addedMapObjects.Exists(item => item.Id == plotToAdd.MapObjectId))) mapObject = addedMapObjects.First(item => item.Id == plotToAdd.MapObjectId);

                        // A plot with a main plot id is aligned on that main plot, which is
                        // searched first among the added plots, then among the updated ones.
                        if (!plotToAdd.PlotCrop.MainPlotId.IsNullOrEmpty())
                        {
                            Plot mainPlot = addedPlots.FirstOrDefault(item => item.Id == plotToAdd.PlotCrop.MainPlotId);

                            if (mainPlot == null)
                            {
                                // A main plot found among the updated plots is first updated
                                // against itself, before the added plot is updated with it as main
                                // plot.
                                mainPlot = updatedPlots.FirstOrDefault(item => item.Id == plotToAdd.PlotCrop.MainPlotId);
                                UpdatePlot(mainPlot, mapObject, mainPlot, userCanCreateFourth, functions);
                                UpdateDatePlot(mainPlot, mainPlot);
                            }

                            UpdatePlot(plotToAdd, mapObject, mainPlot, userCanCreateFourth, functions);
                            UpdateDatePlot(plotToAdd, mainPlot);
                        }
                    }

                    // The plot rule runs even when the default-unit steps failed, so those
                    // violations are reported together with the rule's.
                    businessResultFilters.Merge(rule.CheckPlot(plotToAdd, functions));

                    if (!businessResultFilters.HasViolations())
                    {
                        //Check PAC/LSU/Residues surface
                        var plots = new PlotCollection { plotToAdd };
                        // Each check below receives a one-plot collection, so it only sees this
                        // plot; they all write into the per-plot result.
                        PlotRuleService.CheckPlots(plots, false, true, null, businessResultOtherChecks);

                        // Check la cohérence entre la destination de l'îlot et l'espèce de la culture
                        var checkPlots = new PlotCollection { plotToAdd };
                        PlotRuleService.CheckCropBotanicalSpeciesAndCropDestinationAssociation(checkPlots, businessResultOtherChecks);

                        // Check la cohérence des unités de rendement de l'objectif entre les cultures liées
                        var checkPlotsUnit = new PlotCollection { plotToAdd };
                        PlotRuleService.CheckCropYieldUnitKind(checkPlotsUnit, businessResultOtherChecks);

                        // Check la cohérence entre le type de sol du zonage de sol et le type de sol année
                        CheckSoilKind(plotToAdd, businessResultOtherChecks);

                        //Creation of islet if necessary
                        if (!businessResultOtherChecks.HasViolations())
                        {
                            // A pending islet is created once, by the first plot that reaches this
                            // point and refers to it, and takes that plot's city; later plots find
                            // its id in isletCreatedIds.
                            Islet islet = isletToCreate.FirstOrDefault(item => item.Id == plotToAdd.PlotDescription.IsletId);
                            if ((islet != null) && (!isletCreatedIds.Contains(islet.Id)))
                            {
                                islet.CityId = plotToAdd.PlotDescription.CityId;
                                var businessResultAddIslet = new BusinessResult();
                                businessResultAddIslet.Merge(isletDalService.AddIslets(new List<Islet> { islet }, null, declaredSheetId, null));
                                // The id is recorded only on success, so a failed islet is tried
                                // again by the next plot that refers to it.
                                if (!businessResultAddIslet.HasViolations()) isletCreatedIds.Add(islet.Id);
                                businessResultOtherChecks.Merge(businessResultAddIslet);
                            }
                        }
                    }

                    // After this merge, one check on businessResultOtherChecks decides both saving
                    // and the removal below.
                    businessResultOtherChecks.Merge(businessResultFilters);
                    if (!businessResultOtherChecks.HasViolations())
                    {
                        try
                        {
                            var plots = new Common.Parcels.Plot.PlotCollection();
                            plots.Add(plotToAdd);
                            // The plot is saved alone onto the parcellary sheet, with the full
                            // addedMapObjects list and elastic unit conversion; AddPlots reports
                            // into the per-plot result.
                            Core.Parcels.Plot.PlotDalService.AddPlots(plots, addedMapObjects, parcellarySheetId, UnitConversionMode.Elastic, null, businessResultOtherChecks, true);

                            // Only plots with a parent code or parent id go through the cut
                            // update; its violations go to the overall businessResult, so they do
                            // not trigger the group removal below.
                            if (!string.IsNullOrEmpty(plotToAdd.PlotDescription.ParentPlotCode) || (!(Lanlavik.GuidHelper.IsNullOrEmpty(plotToAdd.PlotDescription.ParentPlotId))))
                            {
                                //Update the parcel cut
                                UpdateFertiPlotCut(plotToAdd, businessResult);
                            }
                        }
                        catch (Exception exception)
                        {
                            // These three exception kinds get the import's own plot error message
                            // naming the plot, and any other exception keeps its own message; both
                            // are filed as an FK violation on the plot's Id property.
                            if ((exception is PrimaryKeyException) || (exception is Lanlavik.PV.Common.DalTools.ConstraintException) || (exception is InvalidOperationException))
                            {
                                businessResultOtherChecks.EntitiesRef[plotToAdd].PropertiesRef["Id"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Import.WizardImportForm.LogPlotError", plotToAdd.PlotDescription.Name);
                            }
                            else
                            {
                                businessResultOtherChecks.EntitiesRef[plotToAdd].PropertiesRef["Id"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, exception.Message);
                            }
                        }

                        // Only main plots are counted, so a group made of one main plot and two
                        // linked plots adds 1 to reallyImported.
                        if (!businessResultOtherChecks.HasViolations() && plotToAdd.PlotCrop.MainPlotId == plotToAdd.Id)
                        {
                            reallyImported++;
                        }
                    }


                    businessResult.Merge(businessResultOtherChecks);
                    if (businessResultOtherChecks.HasViolations())
                    {
                        // Counts the processed plots that stay after the removal. Example: with
                        // [A, B, C, D], where A and B belong to main plot A and C and D belong to
                        // main plot C, a failure on D at i=3 keeps A and B, so the count is 2; C
                        // and D are removed and the loop stops. A failure on B at i=1 keeps 0, so
                        // the loop resumes at index 0 on C.
                        int keptProcessed = addedPlots.Take(i + 1).Count(item => item.PlotCrop.MainPlotId != plotToAdd.PlotCrop.MainPlotId && item != plotToAdd);
                        // Every plot sharing the failed plot's main plot id leaves the list,
                        // including group members saved earlier in the loop; this only edits the
                        // caller's list and issues no delete for them.
                        addedPlots.RemoveAll(item => item.PlotCrop.MainPlotId == plotToAdd.PlotCrop.MainPlotId);
                        // The failed plot is removed separately as well, in case its own main plot
                        // id differs from the group value just removed.
                        addedPlots.Remove(plotToAdd);
                        // Next plot will get the position right after the processed plots still in the list, that's why next line
                        i = keptProcessed - 1;
                        // Violations with known DAL resource ids on the failed plot get import-log
                        // messages that name the plot.
                        ViolationTreatmentForLoggingReport(businessResultOtherChecks.AllViolations(), plotToAdd);
                    }

                }

                // Crop/variety violations are added once, after every added plot has been handled.
                if (checkCropCropVariety.HasViolations())
                {
                    businessResult.Merge(checkCropCropVariety);
                }

                // to delete the parent plot if need
                if (_deletedParentPlot != null)
                {
                    // Runs once after all added plots, and only when _deletedParentPlot is set.
                    DeletedParentPlot();
                }
            }

            // Runs whether or not plots were added, with the islet list, the ids already created
            // and the sheet ids, parcellarySheetId by ref; its result joins the same
            // businessResult.
            businessResult.Merge(UpdatePlots(updatedPlots, updatedMapObjects, ref reallyUpdated, ref parcellarySheetId,
                    declaredSheetId, isletToCreate, isletCreatedIds, functions));
            return businessResult;
        }

        /// <summary>
        /// Check the soil kind
        /// </summary>
        /// <param name="plot">The plot</param>
        /// <param name="businessResult">The result</param>
        private static void CheckSoilKind(Plot plot, BusinessResult businessResult)
        {
            // Check la cohérence entre le type de sol du zonage de sol et le type de sol année
            var invalidSoilKindResult = PlotRuleService.CheckInvalidSoilKind([plot]);

            // The rule's own result is merged first; the extra error below is added only when the
            // rule succeeded.
            businessResult.Merge(invalidSoilKindResult);

            // The error applies only when the plot's id appears among the invalid plots the rule
            // returned.
            if (invalidSoilKindResult.IsSuccess && invalidSoilKindResult.Value.Any(item => item.Id == plot.Id))
            {
                // The error is attached to the plot's Id property, with a localized message that
                // names the plot.
                businessResult.EntitiesRef[plot].PropertiesRef["Id"].Violations.Add(BusinessErrorKinds.EntityRef.EntityRefBase,
                    BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.PlotSoilKindInconsistency", plot.PlotDescription.Name));
            }
        }

        /// <summary>
        /// Rewrites, in place, the Message of each violation whose first resource id matches a
        /// known plot key, using an import-log text that names the plot; other violations keep
        /// their message.
        /// </summary>
        private static void ViolationTreatmentForLoggingReport(BusinessViolationCollection violations, Plot plot)
        {
            for (int i = 0; i < violations.Count; i++)
            {
                // Only IdResource[0] is compared, so every violation passed here needs at least
                // one resource id or the indexer throws.
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.Message.PlotDalFKPlotPAC")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogCropSIEInvalid", plot.PlotDescription.Name);
                }
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.Message.PlotDalFKPlotPACAsso")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogPACPlotAssoNotFind", plot.PlotDescription.Name);
                }
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.Message.FieldDalFKRegrowth")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogRegrowthError", plot.PlotDescription.Name);
                }
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.Message.PlotDalFKPlotPACSeedDestination")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogDestinationError", plot.PlotDescription.Name);
                }
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.Message.AssociatedPlotPACInvalid")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogAssociatedPlotPACInvalid", plot.PlotDescription.Name);
                }
                // The %Activity% part of this key is compared as literal text, not as a pattern.
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.%Activity%.Message.PlotDalFKCrop")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogCropInvalid", plot.PlotDescription.Name);
                }
                else if (violations[i].IdResource[0] == "Core.Parcels.Plot.Message.PlotSurfaceRequired")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogCropSurfaceInvalid", plot.PlotDescription.Name);
                }
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.%Activity%.Message.CropChangedError")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.CropChangedError", plot.PlotDescription.Name);
                }
                if (violations[i].IdResource[0] == "Core.Parcels.Plot.Message.SurfaceUnitChangedError")
                {
                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.SurfaceUnitChangedError", plot.PlotDescription.Name);
                }
            }
        }
    }
}
