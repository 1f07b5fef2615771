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
    public partial class PrintingSettingsService : IPrintingSettingsService
    {
        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression de la fiche chantier
        /// </summary>
        public void SaveWorkSheetPrintingSettings(WorkSheetPrintingSettings setting, out BusinessResult businessResult)
        {
            // The null check must come first, because the save call below dereferences setting to
            // get DocumentId.
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            // Every save in this file writes at the model context level, whatever level the
            // settings were loaded from. Document-keyed settings use the DocumentId carried by the
            // settings object.
            new WorkSheetPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du relevé des prix et apport
        /// </summary>
        public void SaveStockPriceSupplyPrintingSettings(StockPriceSupplyPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            new StockPriceSupplyPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Doit enregistrer/met à jour les paramètres de l'impression de rapport économique marge
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression de rapport économique marge à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveEconomicMarginPrintingSettings(EconomicMarginPrintingSettings setting, out BusinessResult businessResult)
        {
            // The null check guards the DocumentId read and the EconomicUserSettings reads below.
            // Note that EconomicUserSettings itself must also be non-null, or the copy throws.
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            // The layout is saved first. The economic part is saved afterwards even if this save
            // reported an error.
            new EconomicMarginPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);

            // Only these four fields of the economic user settings are copied into the printing
            // form and persisted. Any other field on the source object is not saved by this
            // method.
            PrintingEconomicUserSettings economicUserSettings = new PrintingEconomicUserSettings()
            {
                SettingsId = setting.EconomicUserSettings.SettingsId,
                SupplyCostKindId = setting.EconomicUserSettings.SupplyCostKindId,
                HarvestPriceKindId = setting.EconomicUserSettings.HarvestPriceKindId,
                ThirdId = setting.EconomicUserSettings.ThirdId
            };

            // This second save has its own result. It is merged so the caller sees the outcome of
            // both writes, and a failure in either marks the whole call unsuccessful.
            new PrintingEconomicUserSettingsDalService().SaveSettings(economicUserSettings, PVContextLevel.PVModelContext, out BusinessResult br);
            businessResult.Merge(br);
        }

        /// <summary>
        /// Doit enregistrer/met à jour les paramètres d'impression de la carte.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression de la carte à enregistrer.</param>
        /// <param name="businessResult">Business result.</param>
        public void SaveMapPrintingSettings(MapPrintingSettings setting, out BusinessResult businessResult)
        {
            // Unlike the other saves, the map save runs inside an explicit data access session,
            // and its DAL writes through the session connection.
            businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The DAL shares this result object, so its errors are visible to the IsSuccess
                // check that decides whether to complete the session.
                new MapPrintingSettingsDalService() { Connect = dataAccessSession.Connection as Connect, Br = businessResult }.Save(setting);

                // The session is completed only when no error has been recorded. Otherwise it is
                // disposed without Complete.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Enregistre/met à jour les paramètres de l'impression du rapport des matériels.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du rapport des matériels à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveEquipmentReportPrintingSettings(EquipmentReportPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            new EquipmentReportPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètres de l'impression du salarié rapport ouvrage.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du salarié rapport ouvrage à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveFarmLaborReportPrintingSettings(FarmLaborReportPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            new FarmLaborReportPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètres de l'impression du rapport exposition risque.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du rapport exposition risque à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveRiskExposureReportPrintingSettings(RiskExposureReportPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            new RiskExposurePrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du rapport de consommation
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du rapport de consommation à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveConsumptionReportPrintingSettings(ConsumptionReportPrintingSettings setting, out BusinessResult businessResult)
        {
            // The null check covers setting; EconomicUserSettings must also be non-null for the
            // copy below.
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            // Layout first; the economic part is written whether or not this save succeeded.
            new ConsumptionReportPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);

            // Only the id, supply cost kind, third and harvest price kind are copied and
            // persisted.
            PrintingEconomicUserSettings economicUserSettings = new PrintingEconomicUserSettings()
            {
                SettingsId = setting.EconomicUserSettings.SettingsId,
                SupplyCostKindId = setting.EconomicUserSettings.SupplyCostKindId,
                ThirdId = setting.EconomicUserSettings.ThirdId,
                HarvestPriceKindId = setting.EconomicUserSettings.HarvestPriceKindId
            };

            // Messages from the economic save are merged into the layout result so both outcomes
            // reach the caller.
            new PrintingEconomicUserSettingsDalService().SaveSettings(economicUserSettings, PVContextLevel.PVModelContext, out BusinessResult br);
            businessResult.Merge(br);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du rapport d'itinéraire technique
        /// </summary>
        public void SaveTechnicalItineraryPrintingSettings(TechnicalItineraryPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            new TechnicalItineraryPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Méthode permettant d'enregistrer/mettre à jour les paramètres de l'impression des actions.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression des actions à enregistrer.</param>
        /// <param name="businessResult">La business result.</param>
        public void SaveActionPrintingSettings(ActionPrintingSettings setting, out BusinessResult businessResult)
        {
            // EconomicUserSettings must be non-null as well as setting, since its fields are
            // copied below.
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            new ActionPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);

            // The same four fields as the other economic reports are copied into the printing
            // form.
            PrintingEconomicUserSettings economicUserSettings = new PrintingEconomicUserSettings()
            {
                SettingsId = setting.EconomicUserSettings.SettingsId,
                SupplyCostKindId = setting.EconomicUserSettings.SupplyCostKindId,
                ThirdId = setting.EconomicUserSettings.ThirdId,
                HarvestPriceKindId = setting.EconomicUserSettings.HarvestPriceKindId
            };

            // Merged into the layout result, so a failure in either write is reported.
            new PrintingEconomicUserSettingsDalService().SaveSettings(economicUserSettings, PVContextLevel.PVModelContext, out BusinessResult br);
            businessResult.Merge(br);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du rapport d'itinéraire technique économique
        /// </summary>
        public void SaveEconomicTechnicalItineraryPrintingSettings(EconomicTechnicalItineraryPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            // Layout first; the economic part follows regardless of this result.
            new EconomicTechnicalItineraryPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);

            // Only these four fields reach storage.
            PrintingEconomicUserSettings economicUserSettings = new PrintingEconomicUserSettings()
            {
                SettingsId = setting.EconomicUserSettings.SettingsId,
                SupplyCostKindId = setting.EconomicUserSettings.SupplyCostKindId,
                ThirdId = setting.EconomicUserSettings.ThirdId,
                HarvestPriceKindId = setting.EconomicUserSettings.HarvestPriceKindId
            };

            // Merged so both writes are reflected in the result returned to the caller.
            new PrintingEconomicUserSettingsDalService().SaveSettings(economicUserSettings, PVContextLevel.PVModelContext, out BusinessResult br);
            businessResult.Merge(br);
        }

        /// <summary>
        /// Méthode permettant d'enregistrer/mettre à jour les paramètres de l'impression de rapport des achats.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du rapport des achats à enregistrer.</param>
        /// <returns>La business result.</returns>
        public BusinessResult SavePurchaseReportPrintingSettings(PurchaseReportPrintingSettings setting)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            // The DAL's own result is returned as is, with no out parameter.
            return new PurchaseReportPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId);
        }

        /// <summary>
        /// Doit enregistrer/mettre à jour les paramètres de l'impression de la déclaration NFlux.
        /// </summary>
        /// <param name="settings">Les paramètres de l'impression de la déclaration NFlux à enregistrer.</param>
        /// <param name="businessResult">Business result de la déclaration.</param>
        public void SaveNFluxDeclarationPrintingSettings(NFluxDeclarationPrintingSettings settings, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            businessResult = new BusinessResult();

            new NFluxDeclarationPrintingSettingsDalService().SaveSettings(settings, PVContextLevel.PVModelContext, settings.DocumentId, out businessResult); 
        }

        /// <summary>
        /// Doit enregistrer/met à jour les paramètres de l'impression de rapport de comparaison des opérations
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression de rapport de comparaison des opérations à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveComparisonOperationsPrintingSettings(ComparisonOperationsPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            // Layout first; the economic user settings are written afterwards in a separate call.
            new ComparisonOperationsPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);

            // Same four-field copy as the other economic reports.
            PrintingEconomicUserSettings economicUserSettings = new PrintingEconomicUserSettings()
            {
                SettingsId = setting.EconomicUserSettings.SettingsId,
                SupplyCostKindId = setting.EconomicUserSettings.SupplyCostKindId,
                ThirdId = setting.EconomicUserSettings.ThirdId,
                HarvestPriceKindId = setting.EconomicUserSettings.HarvestPriceKindId
            };

            // Merged so the caller sees errors from either write.
            new PrintingEconomicUserSettingsDalService().SaveSettings(economicUserSettings, PVContextLevel.PVModelContext, out BusinessResult br);
            businessResult.Merge(br);
        }

        /// <summary>
        /// Méthode permettant d'enregistrer/mettre à jour les paramètres de l'impression d'impression de rapport des ventes.
        /// </summary>
        /// <param name="settings">Les paramètres de l'impression du rapport de vente à enregistrer.</param>
        /// <param name="businessResult">Business result.</param>
        public void SaveSaleReportPrintingSettings(SaleReportPrintingSettings settings, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            businessResult = new BusinessResult();

            new SaleReportPrintingSettingsDalService().SaveSettings(settings, PVContextLevel.PVModelContext, settings.DocumentId, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du rapport des valeurs caractéristiques.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression des valeurs caractéristiques à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveEnvironmentalIndicatorsPrintingSettings(EnvironmentalIndicatorsPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            // The out parameter is assigned only by the DAL call.
            new EnvironmentalIndicatorsPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du rapport des chantiers
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du rapport des chantiers à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveWorkPlanPrintingSettings(WorkPlanPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            businessResult = new BusinessResult();

            new WorkPlanPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Méthode permettant d'enregistrer/mettre à jour les paramètres de l'impression des courbes de fertilité des sols.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression à enregistrer.</param>
        /// <param name="businessResult">La business result.</param>
        public void SaveSoilAdvancesPrintingSettings(SoilAdvancesPrintingSettings setting, out BusinessResult businessResult)
        {
            // No null check is made here; the DAL receives setting as given.
            businessResult = new BusinessResult();
            // Soil advances settings are saved without a document id, at the model context level.
            new SoilAdvancesPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètres de l'impression de l'entretien des matériels.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression de l'entretien des matériels à enregistrer.</param>
        /// <returns></returns>
        public BusinessResult SaveEquipmentMaintenancePrintingSettings(EquipmentMaintenancePrintingSettings setting)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));

            // The DAL returns its result directly, which becomes this method's return value.
            return new EquipmentMaintenancePrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètres de l'impression de la déclaration CanadaGAP.
        /// </summary>
        /// <param name="settings">Les paramètres de l'impression de la déclaration CanadaGAP à enregistrer.</param>
        /// <returns></returns>
        public BusinessResult SaveCanadaGAPPrintingSettings(CanadaGAPPrintingSettings settings)
        {
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            BusinessResult businessResult;

            // CanadaGAP settings are saved at the model context level, matching the level they are
            // always loaded from.
            new CanadaGAPPrintingSettingsDalService().SaveSettings(settings, PVContextLevel.PVModelContext, settings.DocumentId, out businessResult);
            return businessResult;
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du rapport d'itinéraire technique de tiers
        /// </summary>
        public BusinessResult SaveExternalTechnicalItineraryPrintingSettings(ExternalTechnicalItineraryPrintingSettings settings)
        {
            ParameterHelper.CheckNullParameter(settings, nameof(settings));

            BusinessResult br;
            // The layout result becomes the returned result, and messages from the economic save
            // are merged into it.
            new ExternalTechnicalItineraryPrintingSettingsDalService().SaveSettings(settings, PVContextLevel.PVModelContext, settings.DocumentId, out br);

            // The copy reads PrintingEconomicUserSettings, so that property must be non-null on
            // the settings passed in.
            PrintingEconomicUserSettings printingEconomicUserSettings = new PrintingEconomicUserSettings()
            {
                SettingsId = settings.PrintingEconomicUserSettings.SettingsId,
                SupplyCostKindId = settings.PrintingEconomicUserSettings.SupplyCostKindId,
                ThirdId = settings.PrintingEconomicUserSettings.ThirdId,
                HarvestPriceKindId = settings.PrintingEconomicUserSettings.HarvestPriceKindId,
            };

            // Written at the model context level, while the matching load reads these settings at
            // the caller's level.
            new PrintingEconomicUserSettingsDalService().SaveSettings(printingEconomicUserSettings, PVContextLevel.PVModelContext, out BusinessResult salesReportPrintingBr);
            // Merging reports failures from either write in the returned result.
            br.Merge(salesReportPrintingBr);
            return br;
        }

        /// <summary>
        /// Enregistre/met à jour les paramètre de l'impression du rapport de chantiers en cours.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du rapport de chantiers en cours à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SaveOngoingWorkPrintingSettings(OngoingWorkPrintingSettings setting, out BusinessResult businessResult)
        {
            // With no null check, a null setting throws a NullReferenceException when DocumentId
            // is read, before anything is saved.
            new OngoingWorkPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }

        /// <summary>
        /// Enregistre/met à jour les paramètres de l'impression du rapport des PER.
        /// </summary>
        /// <param name="setting">Les paramètres de l'impression du rapport des PER à enregistrer</param>
        /// <param name="businessResult">Business result</param>
        public void SavePERPrintingSettings(PERPrintingSettings setting, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(setting, nameof(setting));
            // The out parameter is assigned only by the DAL call.
            new PERPrintingSettingsDalService().SaveSettings(setting, PVContextLevel.PVModelContext, setting.DocumentId, out businessResult);
        }
    }
}
