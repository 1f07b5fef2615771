/*
 * Removes, for a list of third ids, the user link held on each third and the many per-third
 * records kept elsewhere: filter, map, printing, import and other settings, roles, trace data,
 * operation links, a tracker and an account. Execute runs one private step per kind of record in a
 * fixed order, and every step reads the same three properties: the id list, the open connection
 * and the shared business result. Each step first asks the business result for violations and does
 * nothing if there are any, so once a step records a violation the remaining steps are skipped.
 * Most steps hand the ids to a data-access service; three run their own SQL scoped to the current
 * domain. All three properties must be set before Execute is called.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Class in charge of deleting users.
    /// </summary>
    public class UserDeleter
    {
        /// <summary>
        /// Ids of the thirds to process; every step reads this same list and none changes it. It
        /// must not be null: Execute reads Count before anything else, so a null list throws. In
        /// the three direct SQL statements the list is sent as a table parameter read through an IN
        /// subquery, so a duplicate id matches the same rows once and adds nothing.
        /// </summary>
        public List<Guid> ThirdIds { get; set; }

        /// <summary>
        /// Database connection handed to every step, either as a method argument or by setting a
        /// service's Connect property; the three direct SQL steps create their commands from it, so
        /// a null value there throws as soon as one of them runs.
        /// </summary>
        public Connect Connect { get; set; }
        /// <summary>
        /// Shared violation collector: steps pass it to services, as an argument or through a Br or
        /// BusinessResult property, and check it before doing any work. If it already holds a
        /// violation when Execute starts, every step returns at once and nothing is deleted. A null
        /// value throws at the first step's check.
        /// </summary>
        public BusinessResult BusinessResult { get; set; }

        /// <summary>
        /// Runs every cleanup step in the listed order. The steps return nothing; the only link
        /// between them is the violation check each makes on BusinessResult at its start, so a step
        /// that records a violation stops all later ones, while an exception from a step, such as a
        /// failing SQL command, leaves Execute at once. A new step needs both a call here and the
        /// same guard at its top, or it would still run after an earlier step had failed.
        /// </summary>
        public void Execute()
        {
            // An empty list ends here with no command sent and BusinessResult unchanged; ThirdIds
            // = [] makes no database call at all. The empty case is handled only here, so the
            // steps below always receive at least one id.
            if (ThirdIds.Count == 0)
            {
                return;
            }

            // Runs first, so the user link on each third is cleared before any of the settings,
            // roles or other records are removed.
            DeleteThirdUsers();
            DeleteDefaultFilterSettings();
            DeleteMapSheetSettings();
            DeleteMapUserSettings();
            DeleteAttractionSettings();
            DeleteActionUserSettings();
            DeletePlotSettings();
            DeletePlotUserSettings();
            DeleteParcelsGenerationSettings();
            DeleteFormat();
            DeleteUserRoles();
            DeleteOtherSupplyFilterSettings();
            DeleteSeedFilterSettings();
            DeleteActionFilterSettings();
            DeleteFarmFilterSettings();
            DeleteIEConceptSettings();
            DeleteDocumentKindSettings();
            DeleteSyncSettings();
            DeleteMapCategorySettings();
            DeleteDebugParamsSettings();
            DeleteVideoSettings();
            DeleteFarmLaborReportPrintingSettings();
            DeleteFertiTrace();
            DeleteFertiFormSettings();
            DeleteStockPriceSupplyFilter();
            DeletePhytoFilterSettings();
            DeleteActionDomainSettings();
            DeleteBotanicalSpeciesSettings();
            DeleteDiagnosisDomainSettings();
            DeleteFertilizerFilterSettings();
            DeleteMapDomainSettings();
            DeleteThirdOperation();
            DeletePrintingSettings();
            DeleteMapPrintingSettings();
            DeleteRasterSettings();
            DeleteStockPriceSupplyPrintingSettings();
            DeleteEconomicMarginPrintingSettings();
            DeletePrintingEconomicUserSettings();
            DeleteUnitSettings();
            DeleteWorkSheetPrintingSettings();
            DeleteEquipmentReportPrintingSettings();
            DeleteEconomicTechnicalItineraryPrintingSettings();
            DeleteActionPrintingSettings();
            DeleteGroupPrintingSettings();
            DeleteIESettings();
            DeleteConsumptionReportPrintingSettings();
            DeleteTechnicalItineraryPrintingSettings();
            DeleteEnvironmentalIndicatorsPrintingSettings();
            DeletePurchaseReportPrintingSettings();
            DeletePrintingZoneSettings();
            DeleteOperationPriceSettings();
            DeletePlotFilterSettings();
            DeleteNFluxDeclarationPrintingSettings();
            DeleteWorkPlanPrintingSettings();
            DeleteEconomicUserSettings();
            DeleteGrasslandYieldCalculatorSettings();
            DeleteFertiDomainSettings();
            DeleteRiskExposurePrintingSettings();
            DeleteComparisonOperationsPrintingSettings();
            DeleteExternalVarMappingSettings();
            DeleteTracker();
            DeleteSoilAdvancesPrintingSettings();
            DeleteOngoingWorkPrintingSettings();
            // Runs second to last; the account service is reached only if all the steps above left
            // BusinessResult free of violations.
            DeleteSpotifarmAccount();
            DeletePERPrintingSettings();
        }

        /// <summary>
        /// Unlike most steps, configures the service through its Connect and Br properties and then
        /// calls DeleteFromThirds with only the id list.
        /// </summary>
        private void DeleteSpotifarmAccount()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }
            Spotifarm.SpotifarmDalService spotifarmDalService = new Spotifarm.SpotifarmDalService
            {
                Connect = Connect,
                Br = BusinessResult
            };
            spotifarmDalService.DeleteFromThirds(ThirdIds);
        }

        /// <summary>
        /// Detaches users from the thirds instead of deleting rows: UserId becomes NULL on each
        /// matching third, and the third rows themselves stay in place.
        /// </summary>
        private void DeleteThirdUsers()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Both conditions must hold: the Id must appear in the @thirdIds table and the row
            // must belong to the domain given by @DomainId. For example, with ids [a, b], thirds a
            // and b in the current domain lose their UserId, while a third c, or any row outside
            // that domain, is left as it is.
            string sql = $@"UPDATE PV.Third 
                                        SET PV.Third.UserId = NULL
                                        WHERE PV.Third.Id IN (SELECT Id FROM @thirdIds) 
                                        AND PV.Third.DomainId = @DomainId;";

            using (var sqlCommand = Connect.CreateSqlCommand(sql))
            {
                // Clears any parameters on the command so it carries only the two added next.
                sqlCommand.Parameters.Clear();
                // Sends the ids as a table-valued parameter named @thirdIds, which the SQL reads
                // through SELECT Id FROM @thirdIds; this name must stay the same as the one in the
                // query text.
                sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@thirdIds", ThirdIds));
                // Adds the @DomainId parameter that the WHERE clause needs; it is built without
                // any value from this class.
                sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                // The affected row count is discarded, so ids that match no third raise no error
                // and leave BusinessResult as it was.
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The settings steps from here on follow one pattern: return on an existing violation,
        /// create a fresh service, and pass the ids, connection and business result to its delete
        /// method, leaving any violation it records for the next step's guard to see.
        /// </summary>
        private void DeleteDefaultFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var defaultFilterSettingsDalService = new Settings.DefaultFilterSettingsDalService();
            defaultFilterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteMapSheetSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Map sheet settings go through a named method on the sheet service rather than a
            // generic Delete, but with the same three arguments.
            var sheetDalService = new Map.Config.Sheet.SheetDalService();
            sheetDalService.DeleteMapSheetSettings(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteMapUserSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var mapUserSettingsDalService = new Settings.MapUserSettingsDalService();
            mapUserSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteAttractionSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var attractionSettingsDalService = new Settings.AttractionSettingsDalService();
            attractionSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteActionUserSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var actionSettingsDalService = new Settings.ActionUserSettingsDalService();
            actionSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeletePlotSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var plotSettingsDalService = new Settings.PlotSettingsDalService();
            plotSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeletePlotUserSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var plotUserSettingsDalService = new Settings.PlotUserSettingsDalService();
            plotUserSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteParcelsGenerationSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var parcelsGenerationSettingsDalService = new Settings.ParcelsGenerationSettingsDalService();
            parcelsGenerationSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Formats are removed through a common service with the same three-argument call as the
        /// settings services.
        /// </summary>
        private void DeleteFormat()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var formatService = new Common.FormatService();
            formatService.DeleteFormat(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Calls a static method on ThirdDalService, so no service instance is created for the
        /// roles.
        /// </summary>
        private void DeleteUserRoles()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            ThirdDalService.DeleteUserRoles(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteOtherSupplyFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var otherSupplyFilterSettingsDalService = new Settings.OtherSupplyFilterSettingsDalService();
            otherSupplyFilterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteSeedFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var seedFilterSettingsDalService = new Settings.SeedFilterSettingsDalService();
            seedFilterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteActionFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var actionFilterSettingsDalService = new Settings.ActionFilterSettingsDalService();
            actionFilterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteFarmFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var farmFilterSettingsDalService = new Settings.FarmFilterSettingsDalService();
            farmFilterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteIEConceptSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Import-side service that still takes the ids, connection and business result like
            // the settings services.
            var ieConceptSettingsDalService = new Import.IEConceptSettingsDalService();
            ieConceptSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteDocumentKindSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var documentKindSettingsService = new Settings.DocumentKindSettingsDalService();
            documentKindSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteSyncSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var syncSettingsService = new Settings.SyncSettingsDalService();
            syncSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteMapCategorySettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Map category settings are removed through the map configuration service, again with
            // the shared three arguments.
            var configMapService = new Map.Config.ConfigMapService();
            configMapService.DeleteMapCategorySettings(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteDebugParamsSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var debugParamsSettingsService = new Settings.DebugParamsSettingsDalService();
            debugParamsSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteVideoSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var videoSettingsService = new Settings.VideoSettingsDalService();
            videoSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteFarmLaborReportPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // First of the printing-settings steps; each creates its own service for one kind of
            // report and passes the same three arguments.
            var printingSettingsService = new Engine.Printing.PrintingSettingsService.FarmLaborReportPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Deletes rows rather than clearing a column: every FertiTraceData row in the current
        /// domain whose ThirdId is in the list is removed.
        /// </summary>
        private void DeleteFertiTrace()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Same parameter pair as the user update: @DomainId scopes the delete and @thirdIds
            // supplies the ids, so a row is removed only when both match.
            string sql = $@"DELETE FROM PV.FertiTraceData
                                            WHERE PV.FertiTraceData.DomainId = @DomainId
                                            AND PV.FertiTraceData.ThirdId IN (SELECT Id FROM @thirdIds)";

            using (var sqlCommand = Connect.CreateSqlCommand(sql))
            {
                // Clears any parameters so the command carries only the id table and the domain id
                // added next.
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@thirdIds", ThirdIds));
                sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                // Rows that match nothing are not an error; the count of deleted rows is not
                // checked.
                sqlCommand.ExecuteNonQuery();
            }
        }

        private void DeleteFertiFormSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var fertiFormSettingsDalService = new Settings.FertiFormSettingsDalService();
            fertiFormSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteStockPriceSupplyFilter()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var filterSettingsDalService = new Settings.StockPriceSupplyFilterDalService();
            filterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeletePhytoFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var filterSettingsDalService = new Settings.PhytoFilterSettingsDalService();
            filterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteActionDomainSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var filterSettingsDalService = new Settings.ActionDomainSettingsDalService();
            filterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteBotanicalSpeciesSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var filterSettingsDalService = new Settings.BotanicalSpeciesSettingsDalService();
            filterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteDiagnosisDomainSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var filterSettingsDalService = new Settings.DiagnosisDomainSettingsDalService();
            filterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteFertilizerFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var filterSettingsDalService = new Settings.FertilizerFilterSettingsDalService();
            filterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteMapDomainSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var filterSettingsDalService = new Settings.MapDomainSettingsDalService();
            filterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Removes the link rows between operations and the listed thirds within the current
        /// domain; the rows those links point to are not touched by this statement.
        /// </summary>
        private void DeleteThirdOperation()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // For ids [a, b] and link rows (op1, a), (op2, b) and (op3, c) in the current domain,
            // the first two are deleted and (op3, c) is kept.
            string sql = $@"DELETE FROM PV.Operation_Third
                                            WHERE PV.Operation_Third.DomainId = @DomainId
                                            AND PV.Operation_Third.ThirdId IN (SELECT Id FROM @thirdIds)";

            using (var sqlCommand = Connect.CreateSqlCommand(sql))
            {
                // Clears any parameters before adding the two this statement uses.
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@thirdIds", ThirdIds));
                sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                // As in the other direct SQL steps, the affected row count is discarded.
                sqlCommand.ExecuteNonQuery();
            }
        }

        private void DeletePrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Settings.PrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Configured through Connect and Br properties and called with DeleteThirds, unlike the
        /// printing-settings steps that take three arguments.
        /// </summary>
        private void DeleteMapPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var service = new Engine.Printing.PrintingSettingsService.MapPrintingSettingsDalService
            {
                Connect = Connect,
                Br = BusinessResult
            };
            service.DeleteThirds(ThirdIds);
        }

        private void DeleteRasterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var rasterSettingsDalService = new Settings.RasterSettingsDalService();
            rasterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteStockPriceSupplyPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.StockPriceSupplyPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteEconomicMarginPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.EconomicMarginPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeletePrintingEconomicUserSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Service from the common settings area; called the same way as the settings services.
            var printingEconomicUserSettingsService = new Common.Settings.PrintingEconomicUserSettingsDalService();
            printingEconomicUserSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Property-configured service: Connect and Br are set first, and Delete then receives only
        /// the id list.
        /// </summary>
        private void DeleteUnitSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var unitSettingsDalService = new Settings.UnitSettingsDalService
            {
                Connect = Connect,
                Br = BusinessResult
            };
            unitSettingsDalService.Delete(ThirdIds);
        }

        private void DeleteWorkSheetPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.WorkSheetPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteEquipmentReportPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.EquipmentReportPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteEconomicTechnicalItineraryPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.EconomicTechnicalItineraryPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteActionPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.ActionPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteGroupPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Settings.GroupPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteIESettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var ieSettingsDalService = new Import.IESettingsDalService();
            ieSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteConsumptionReportPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.ConsumptionReportPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteTechnicalItineraryPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.TechnicalItineraryPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteEnvironmentalIndicatorsPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.EnvironmentalIndicatorsPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeletePurchaseReportPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.PurchaseReportPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeletePrintingZoneSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingZoneSettingsService = new Settings.PrintingZoneSettingsDalService();
            printingZoneSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteOperationPriceSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            // Operation price settings come from the economic area but use the shared
            // three-argument Delete.
            var operationPriceSettingsDalService = new Economic.Operation.OperationPriceSettingsDalService();
            operationPriceSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeletePlotFilterSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var plotFilterSettingsDalService = new Settings.PlotFilterSettingsDalService();
            plotFilterSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteNFluxDeclarationPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.NFluxDeclarationPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteWorkPlanPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.WorkPlanPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Economic user settings are removed here, separately from the printing-economic user
        /// settings removed earlier.
        /// </summary>
        private void DeleteEconomicUserSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var economicUserSettingsService = new Common.Settings.EconomicUserSettingsDalService();
            economicUserSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteGrasslandYieldCalculatorSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var grasslandYieldCalculatorSettingsDalService = new Settings.GrasslandYieldCalculatorSettingsDalService();
            grasslandYieldCalculatorSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteFertiDomainSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var fertiDomainSettingsDalService = new Settings.FertiDomainSettingsDalService();
            fertiDomainSettingsDalService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteRiskExposurePrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.RiskExposurePrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteComparisonOperationsPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.ComparisonOperationsPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Property-configured like the unit settings step: Connect and Br are set, then Delete
        /// takes only the ids.
        /// </summary>
        private void DeleteExternalVarMappingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var settingsDalService = new Map.Copy.ExternalVarMappingSettingsDalService
            {
                Connect = Connect,
                Br = BusinessResult
            };
            settingsDalService.Delete(ThirdIds);
        }

        /// <summary>
        /// The tracker service exposes its violation collector as BusinessResult rather than Br;
        /// both property-style services receive the same shared instance.
        /// </summary>
        private void DeleteTracker()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var trackerDal = new Action.Tracker.TrackerDal
            {
                Connect = Connect,
                BusinessResult = BusinessResult
            };
            // Removes tracker data by third id through DeleteFromThirds, with the connection and
            // violation collector already set on the service.
            trackerDal.DeleteFromThirds(ThirdIds);
        }

        private void DeleteSoilAdvancesPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.SoilAdvancesPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        private void DeleteOngoingWorkPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.OngoingWorkPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }

        /// <summary>
        /// Last step in Execute; like the others, it runs only if no earlier step recorded a
        /// violation.
        /// </summary>
        private void DeletePERPrintingSettings()
        {
            if (BusinessResult.HasViolations())
            {
                return;
            }

            var printingSettingsService = new Engine.Printing.PrintingSettingsService.PERPrintingSettingsDalService();
            printingSettingsService.Delete(ThirdIds, Connect, BusinessResult);
        }
    }
}
