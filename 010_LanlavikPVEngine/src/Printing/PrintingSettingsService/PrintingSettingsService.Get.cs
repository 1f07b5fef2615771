using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// PrintingSettingsService
    /// </summary>
    public partial class PrintingSettingsService : ServiceBase, IPrintingSettingsService
    {
        /// <summary>
        /// Charge les paramètres de l'impression de la fiche chantier
        /// </summary>
        public BusinessResult<WorkSheetPrintingSettings> LoadWorkSheetPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // Every document-keyed loader in this file has the same shape. The DAL service returns
            // the settings object and reports its messages through an out result, which is then
            // merged into the typed result handed back to the caller.
            BusinessResult businessResult;
            BusinessResult<WorkSheetPrintingSettings> result = new BusinessResult<WorkSheetPrintingSettings>
            {
                Value = (WorkSheetPrintingSettings)new WorkSheetPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out businessResult)
            };
            // The merge has to come after the initializer, because the out variable is only
            // assigned once LoadSettings has returned. Without it, DAL errors would be dropped and
            // the caller would see a successful result.
            result.Merge(businessResult);
            return result;
        }

        /// <summary>
        /// Charge les paramètres de l'impression du relevé des prix et apports
        /// </summary>
        public BusinessResult<StockPriceSupplyPrintingSettings> LoadStockPriceSupplyPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult businessResult;
            BusinessResult<StockPriceSupplyPrintingSettings> result = new BusinessResult<StockPriceSupplyPrintingSettings>
            {
                Value = (StockPriceSupplyPrintingSettings)new StockPriceSupplyPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out businessResult)
            };
            result.Merge(businessResult);
            return result;
        }

        /// <summary>
        /// Charger le paramètre d'impression du rapport des matériels.
        /// </summary>
        /// <param name="documentId">Identifiant du documentId.</param>
        /// <param name="contextLevel">Le niveau de contexte où se trouvent les documents.</param>
        /// <returns></returns>
        public BusinessResult<EquipmentReportPrintingSettings> LoadEquipmentReportPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult businessResult;
            BusinessResult<EquipmentReportPrintingSettings> result = new BusinessResult<EquipmentReportPrintingSettings>
            {
                Value = (EquipmentReportPrintingSettings)new EquipmentReportPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out businessResult)
            };
            result.Merge(businessResult);
            return result;
        }

        /// <summary>
        /// Charge les paramètres de l'impression du salarié rapport ouvrage
        /// </summary>
        public BusinessResult<FarmLaborReportPrintingSettings> LoadFarmLaborReportPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult businessResult;
            BusinessResult<FarmLaborReportPrintingSettings> result = new BusinessResult<FarmLaborReportPrintingSettings>
            {
                Value = (FarmLaborReportPrintingSettings)new FarmLaborReportPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out businessResult)
            };
            result.Merge(businessResult);
            return result;
        }

        /// <summary>
        /// Charge les paramètres de l'impression du rapport exposition risque
        /// </summary>
        public BusinessResult<RiskExposureReportPrintingSettings> LoadRiskExposureReportPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult businessResult;
            BusinessResult<RiskExposureReportPrintingSettings> result = new BusinessResult<RiskExposureReportPrintingSettings>
            {
                Value = (RiskExposureReportPrintingSettings)new RiskExposurePrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out businessResult)
            };
            result.Merge(businessResult);
            return result;
        }

        /// <summary>
        /// Doit charger les settings d'impression marge economique
        /// </summary>
        /// <param name="documentId">Identifiant du document</param>
        /// <param name="contextLevel">Niveau de contexte d'appel</param>
        /// <returns>Return la business des settings</returns>
        public BusinessResult<EconomicMarginPrintingSettings> LoadEconomicMarginPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // This margin report has two sources: the layout settings stored for the document, and
            // the user's economic settings, which are attached to the returned value.
            BusinessResult br;
            BusinessResult<EconomicMarginPrintingSettings> result = new BusinessResult<EconomicMarginPrintingSettings>
            {
                Value = (EconomicMarginPrintingSettings)new EconomicMarginPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };

            // The first DAL result is merged before the out variable is reused on the next call.
            // Merging later would lose the messages from the layout load.
            result.Merge(br);
            // The economic user settings are read by context level alone, with no document id.
            // Every document at the same level therefore receives the same economic values.
            result.Value.EconomicUserSettings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(contextLevel, out br);
            // The caller gets messages from both loads in one result, so a failure in either call
            // makes the whole result unsuccessful.
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètrage économique utilisateur pour l'impression.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings</returns>
        public BusinessResult<PrintingEconomicUserSettings> LoadPrintingEconomicUserSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // These settings are keyed by context level only; the document id plays no part in the
            // lookup.
            BusinessResult br;
            PrintingEconomicUserSettingsDalService printingEconomicUserSettingsDalService = new PrintingEconomicUserSettingsDalService();
            BusinessResult<PrintingEconomicUserSettings> businessResult = new BusinessResult<PrintingEconomicUserSettings>
            {
                Value = (PrintingEconomicUserSettings)printingEconomicUserSettingsDalService.LoadSettings(contextLevel, out br)
            };
            businessResult.Merge(br);
            return businessResult; 
        }

        /// <summary>
        /// Charger les différentes propriété de la mise en page de la carte. 
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de contexte d'appel.</param>
        /// <returns>Retourne la business result des settings</returns>
        public BusinessResult<MapPrintingSettings> LoadMapPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // The map loader opens its own data access session rather than going through
            // LoadSettings, because the lookup also needs the current company third, read on the
            // same connection.
            BusinessResult<MapPrintingSettings> businessResult = new BusinessResult<MapPrintingSettings>();

            // The session receives the same result object, so database errors caught by its
            // handler are recorded where IsSuccess is checked below.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                MapPrintingSettingsDalService dalService = new MapPrintingSettingsDalService();
                // The DAL service is given the session's connection and result, so its queries run
                // inside this session and its errors land in the same result.
                dalService.Connect = dataAccessSession.Connection as Connect;
                dalService.Br = businessResult;

                // The current company third is resolved on the session connection. Its messages go
                // into the same result, so a failure here also prevents the session from being
                // completed.
                Guid currentCompanyThirdID = PVContextService.GetCurrentThird(dataAccessSession.Connection as Connect, businessResult);

                // Map settings are keyed by document, company third and context level together.
                // Two companies can hold different layouts for the same document.
                businessResult.Value = dalService.Load(documentId, currentCompanyThirdID, contextLevel);

                // The session is completed only when no error has been recorded by the third
                // lookup or by the load. Otherwise it is disposed without Complete.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Charger le paramètrage pour l'impression rapport de consommation
        /// </summary>
        /// <param name="documentId">identifiant du document</param>
        /// <param name="contextLevel">Niveau de context d'appel</param>
        /// <returns>Retourne la business result des settings</returns>
        public BusinessResult<ConsumptionReportPrintingSettings> LoadConsumptionReportPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // Like the margin report, consumption settings combine the document's layout with the
            // context-level economic user settings.
            BusinessResult br;
            BusinessResult<ConsumptionReportPrintingSettings> result = new BusinessResult<ConsumptionReportPrintingSettings>
            {
                Value = (ConsumptionReportPrintingSettings)new ConsumptionReportPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            // Merged before the out variable is reused, so messages from the layout load survive
            // the second call.
            result.Merge(br);
            // The economic user settings come from the context level only and are shared by every
            // document at that level.
            result.Value.EconomicUserSettings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(contextLevel, out br);
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charge les paramètres de l'impression du rapport d'itinéraire technique
        /// </summary>
        public BusinessResult<TechnicalItineraryPrintingSettings> LoadTechnicalItineraryPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult businessResult;
            BusinessResult<TechnicalItineraryPrintingSettings> result = new BusinessResult<TechnicalItineraryPrintingSettings>
            {
                Value = (TechnicalItineraryPrintingSettings)new TechnicalItineraryPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out businessResult)
            };
            result.Merge(businessResult);
            return result;
        }

        /// <summary>
        /// Charge les paramètres de l'impression du rapport d'itinéraire technique économique
        /// </summary>
        public BusinessResult<EconomicTechnicalItineraryPrintingSettings> LoadEconomicTechnicalItineraryPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // Same two-step load as the other economic reports: document layout first, then the
            // context-level economic user settings.
            BusinessResult br;
            BusinessResult<EconomicTechnicalItineraryPrintingSettings> result = new BusinessResult<EconomicTechnicalItineraryPrintingSettings>
            {
                Value = (EconomicTechnicalItineraryPrintingSettings)new EconomicTechnicalItineraryPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            // Merged before the out variable is reused by the second load.
            result.Merge(br);
            result.Value.EconomicUserSettings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(contextLevel, out br);
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Méthode permettant de charger le modèle d'impression des actions.
        /// </summary>
        /// <param name="documentId">L'identifiant du document.</param>
        /// <param name="contextLevel">Le niveau de contexte.</param>
        /// <returns>La business result.</returns>
        public BusinessResult<ActionPrintingSettings> LoadActionPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // Action printing settings also carry the user's economic settings, loaded after the
            // document layout.
            BusinessResult br;
            BusinessResult<ActionPrintingSettings> result = new BusinessResult<ActionPrintingSettings>
            {
                Value = (ActionPrintingSettings)new ActionPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            // Merged before the out variable is reused by the second load.
            result.Merge(br);
            result.Value.EconomicUserSettings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(contextLevel, out br);
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Méthode permettant de charger le modèle d'impression de rapport des achats.
        /// </summary>
        /// <param name="documentId">L'identifiant du document.</param>
        /// <param name="contextLevel">Le niveau de contexte.</param>
        /// <returns>La business result du rapport des achats.</returns>
        public BusinessResult<PurchaseReportPrintingSettings> LoadPurchaseReportPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // The purchase report DAL returns its own typed result, so nothing is merged here. The
            // value and messages come back exactly as the DAL produced them.
            PurchaseReportPrintingSettingsDalService dalService = new PurchaseReportPrintingSettingsDalService();
            // The cast on null picks the overload taking a connection and returning a result,
            // rather than the out-parameter overload used by the other loaders.
            return dalService.LoadSettings(contextLevel, documentId, (Connect)null);
        }

        /// <summary>
        /// Charger le paramètre d'impression de la déclaration NFlux.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<NFluxDeclarationPrintingSettings> LoadNFluxDeclarationPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult br;
            BusinessResult<NFluxDeclarationPrintingSettings> result = new BusinessResult<NFluxDeclarationPrintingSettings>
            {
                Value = (NFluxDeclarationPrintingSettings)new NFluxDeclarationPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètrage pour l'impression comparaison des opérations.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings</returns>
        public BusinessResult<ComparisonOperationsPrintingSettings> LoadComparisonOperationsPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // The comparison of operations follows the same two-step pattern: document layout
            // first, then the context-level economic user settings.
            BusinessResult br;
            BusinessResult<ComparisonOperationsPrintingSettings> result = new BusinessResult<ComparisonOperationsPrintingSettings>
            {
                Value = (ComparisonOperationsPrintingSettings)new ComparisonOperationsPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            // Merged before the out variable is reused by the second load.
            result.Merge(br);
            result.Value.EconomicUserSettings = (EconomicUserSettings)new EconomicUserSettingsDalService().LoadSettings(contextLevel, out br);
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètre d'impression du rapport des ventes.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<SaleReportPrintingSettings> LoadSaleReportPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult br;
            BusinessResult<SaleReportPrintingSettings> result = new BusinessResult<SaleReportPrintingSettings>
            {
                Value = (SaleReportPrintingSettings)new SaleReportPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètre d'impression des valeurs caractéristiques.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<EnvironmentalIndicatorsPrintingSettings> LoadEnvironmentalIndicatorsPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult br;
            BusinessResult<EnvironmentalIndicatorsPrintingSettings> result = new BusinessResult<EnvironmentalIndicatorsPrintingSettings>
            {
                Value = (EnvironmentalIndicatorsPrintingSettings)new EnvironmentalIndicatorsPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètre d'impression du rapport des chantiers.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<WorkPlanPrintingSettings> LoadWorkPlanPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult br;
            BusinessResult<WorkPlanPrintingSettings> result = new BusinessResult<WorkPlanPrintingSettings>
            {
                Value = (WorkPlanPrintingSettings)new WorkPlanPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètre d'impression des courbes de fertilité des sols.
        /// </summary>
        /// <param name="filter">Filtre des avancements.</param>
        /// <param name="contextLevel">Niveau du contexte.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<SoilAdvancesPrintingSettings> LoadSoilAdvancesPrintingSettings(SoilAdvancesPrintingSettingsFilter filter, PVContextLevel contextLevel)
        {
            // Soil advances settings are looked up by a filter object instead of a document id, so
            // the key is whatever the filter carries.
            BusinessResult br;
            BusinessResult<SoilAdvancesPrintingSettings> businessResult = new BusinessResult<SoilAdvancesPrintingSettings>()
            {
                Value = (SoilAdvancesPrintingSettings)new SoilAdvancesPrintingSettingsDalService().LoadSettings(contextLevel, filter, null, out br)
            };
            businessResult.Merge(br);
            return businessResult;
        }

        /// <summary>
        /// Charger le paramètre d'impression de l'entretien des matériels.
        /// </summary>
        /// <param name="documentId">Identifiant du documentId.</param>
        /// <param name="contextLevel">Le niveau de contexte où se trouvent les documents.</param>
        /// <returns></returns>
        public BusinessResult<EquipmentMaintenancePrintingSettings> LoadEquipmentMaintenancePrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // The maintenance DAL returns a typed result directly, so no merge step is needed.
            EquipmentMaintenancePrintingSettingsDalService dalService = new EquipmentMaintenancePrintingSettingsDalService();
            return dalService.LoadSettings(contextLevel, documentId, null);
        }

        /// <summary>
        /// Charger le paramètre d'impression de la déclaration CanadaGAP.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<CanadaGAPPrintingSettings> LoadCanadaGAPPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // CanadaGAP settings are always read at the model context level, whatever level the
            // caller passes in.
            BusinessResult br;
            BusinessResult<CanadaGAPPrintingSettings> result = new BusinessResult<CanadaGAPPrintingSettings>
            {
                Value = (CanadaGAPPrintingSettings)new CanadaGAPPrintingSettingsDalService().LoadSettings(PVContextLevel.PVModelContext, documentId, null, out br)
            };
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charge les paramètres de l'impression du rapport d'itinéraire technique de tiers
        /// </summary>
        public BusinessResult<ExternalTechnicalItineraryPrintingSettings> LoadExternalTechnicalItineraryPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            // The third-party itinerary reads its layout at the model context level. Its economic
            // part, however, is read at the caller's level.
            BusinessResult br;
            BusinessResult<ExternalTechnicalItineraryPrintingSettings> result = new BusinessResult<ExternalTechnicalItineraryPrintingSettings>
            {
                Value = (ExternalTechnicalItineraryPrintingSettings)new ExternalTechnicalItineraryPrintingSettingsDalService().LoadSettings(PVContextLevel.PVModelContext, documentId, null, out br)
            };
            // Merged before the out variable is reused by the second load.
            result.Merge(br);
            // This report carries the printing variant of the economic user settings, not the
            // EconomicUserSettings attached by the other economic reports.
            result.Value.PrintingEconomicUserSettings = (PrintingEconomicUserSettings)new PrintingEconomicUserSettingsDalService().LoadSettings(contextLevel, out br);
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètre d'impression de rapport des chantiers en cours.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<OngoingWorkPrintingSettings> LoadOngoingWorkPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult br;
            BusinessResult<OngoingWorkPrintingSettings> result = new BusinessResult<OngoingWorkPrintingSettings>
            {
                Value = (OngoingWorkPrintingSettings)new OngoingWorkPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            result.Merge(br);
            return result;
        }

        /// <summary>
        /// Charger le paramètre d'impression du rapport des PER.
        /// </summary>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="contextLevel">Niveau de context d'appel.</param>
        /// <returns>Retourne la business result des settings.</returns>
        public BusinessResult<PERPrintingSettings> LoadPERPrintingSettings(Guid documentId, PVContextLevel contextLevel)
        {
            BusinessResult br;
            BusinessResult<PERPrintingSettings> result = new BusinessResult<PERPrintingSettings>
            {
                Value = (PERPrintingSettings)new PERPrintingSettingsDalService().LoadSettings(contextLevel, documentId, null, out br)
            };
            result.Merge(br);
            return result;
        }
    }
}
