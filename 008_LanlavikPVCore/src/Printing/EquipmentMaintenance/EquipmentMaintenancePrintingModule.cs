using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Printing.EquipmentSelection;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.Globalization;

namespace Lanlavik.PV.Core.Printing.EquipmentMaintenance
{
    /// <summary>
    /// Module d'impression de l'entrepôt machine en commun à toutes les plateformes.
    /// </summary>
    public class EquipmentMaintenancePrintingModule : EquipmentSelectionPrintingModule
    {
        #region Champs
        /// <summary>
        /// La propriété <see cref="PeriodKindIdProperty"/> représente la propriété de dépendance (backing store) de la période. Cette propriété permet de lier (bind) les champs des périodes sélectionnés.
        /// </summary>
        public static readonly Windows.Data.Internal.ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentMaintenancePrintingModule, int> PeriodKindIdProperty = new Windows.Data.Internal.ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentMaintenancePrintingModule, int>("PeriodKindId");
        /// <summary>
        /// La propriété <see cref="StartingDateProperty"/> représente la propriété de dépendance (backing store) de la date de début. Cette propriété permet de lier (bind) le champ date de début.
        /// </summary>
        public static readonly Windows.Data.Internal.ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentMaintenancePrintingModule, DateTime?> StartingDateProperty = new Windows.Data.Internal.ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentMaintenancePrintingModule, DateTime?>("StartingDate");
        /// <summary>
        /// La propriété <see cref="EndingDateProperty"/> représente la propriété de dépendance (backing store) de la date de fin. Cette propriété permet de lier (bind) le champ date de fin.
        /// </summary>
        public static readonly Windows.Data.Internal.ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentMaintenancePrintingModule, DateTime?> EndingDateProperty = new Windows.Data.Internal.ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentMaintenancePrintingModule, DateTime?>("EndingDate");
        #endregion

        #region Surcharge propriété
        /// <summary>
        /// Obtient le libellé de la campagne sélectionnée.
        /// </summary>
        public string HarvestLabel
        {
            // The harvest year chosen in the default filter wins. The year held by the
            // selected-equipment module is used when there is no filter module, no current item,
            // or a null or empty year id.
            get
            {
                if (DefaultFilterModule != null)
                {
                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(DefaultFilterModule.CurrentItem?.HarvestYearId))
                    {
                        return this.GetHarvestLabelYear(DefaultFilterModule.CurrentItem.HarvestYearId);
                    }
                }

                return GetHarvestLabelYear(SelectedEquipmentPrintingModule.HarvestYearId);
            }
        }
        #endregion

        #region Propriétés - Framwork
        /// <summary>
        /// La propriété <see cref="PeriodKindIdProperty"/> représente la propriété de dépendance (backing store) de la période.
        /// </summary>
        public int PeriodKindId
        {
            // The value goes through PeriodKindIdProperty so that bindings and the DependOn
            // properties IsHarvest, IsDateToDate and DateToDateRightType are notified of the
            // change.
            get { return GetValue<int>(PeriodKindIdProperty); }
            set { SetValue<int>(PeriodKindIdProperty, value); }
        }

        /// <summary>
        /// La propriété <see cref="StartingDateProperty"/> représente la propriété de dépendance (backing store) de la date de début.
        /// </summary>
        public DateTime? StartingDate { get { return GetValue<DateTime?>(StartingDateProperty); } set { SetValue<DateTime?>(StartingDateProperty, value); } }

        /// <summary>
        /// La propriété <see cref="EndingDateProperty"/> représente la propriété de dépendance (backing store) de la date de fin.
        /// </summary>
        public DateTime? EndingDate { get { return GetValue<DateTime?>(EndingDateProperty); } set { SetValue<DateTime?>(EndingDateProperty, value); } }

        /// <summary>
        /// La propriété <see cref="StartingDateToDate"/> représente la propriété de la date de début.
        /// </summary>
        [DependOn("StartingDate")]
        public DateTime? StartingDateToDate
        {
            get
            {
                // A missing start date reads as today minus 366 days. On 10 March 2025 this gives
                // 9 March 2024, because 29 February 2024 lies in between. The fallback is only
                // computed, never stored in StartingDate.
                if (!StartingDate.HasValue)
                {
                    return DateTime.Today.AddDays(-366);
                }

                return StartingDate;
            }

            set
            {
                // The setter writes straight through to StartingDate, so assigning null brings the
                // computed fallback back.
                StartingDate = value;
            }
        }

        /// <summary>
        /// La propriété <see cref="EndingDateToDate"/> représente la propriété de la date de fin.
        /// </summary>
        [DependOn("EndingDate")]
        public DateTime? EndingDateToDate
        {
            get
            {
                // A missing end date reads as today, so with both dates empty the range ends on
                // the current day.
                if (!EndingDate.HasValue)
                {
                    return DateTime.Today;
                }

                return EndingDate;
            }

            set
            {
                EndingDate = value;
            }
        }

        /// <summary>
        /// La propriété <see cref="DisplayCost"/> représente la propriété du champ "Afficher les coûts".
        /// </summary>
        public bool DisplayCost { get; set; }

        /// <summary>
        /// La propriété <see cref="DisplayDepreciation"/> représente la propriété du champ "Afficher les amortissements".
        /// </summary>
        public bool DisplayDepreciation { get; set; }

        /// <summary>
        /// Accès au droit droit économique .
        /// </summary>
        private static bool HasEconomicRight
        {
            get
            {
                // A function that cannot be found counts the same as RightType.None: there is no
                // economic right either way.
                var economicTerm = FunctionManager.Instance.GetFunction("143")?.RightType;
                if (economicTerm != null)
                {
                    return economicTerm != RightType.None;
                }

                return false;
            }
        }
        #endregion

        #region Propriétés - Framwork - liaison
        /// <summary>
        /// Valeur indiquant si la période initialement sélectionnée est 'Campagne'.
        /// </summary>
        [DependOn("PeriodKindId")]
        public bool IsHarvest
        {
            // A PeriodKindId of 2 means harvest and 1 means date range. Clearing one flag sets the
            // other kind, so IsHarvest and IsDateToDate stay opposite as long as only 1 or 2 is
            // stored.
            get { return this.PeriodKindId == 2; }
            set { this.PeriodKindId = value ? 2 : 1; }
        }

        /// <summary>
        /// Valeur indiquant si la période initialement sélectionnée est 'Date du:Date au:'.
        /// </summary>
        [DependOn("PeriodKindId")]
        public bool IsDateToDate
        {
            get { return this.PeriodKindId == 1; }
            set { this.PeriodKindId = value ? 1 : 2; }
        }

        /// <summary>
        /// Obtient le type de droit à utiliser par le contrôle d'affichage de la date de début.
        /// </summary>
        [DependOn("PeriodKindId")]
        public RightType DateToDateRightType
        {
            get
            {
                // Only a PeriodKindId of exactly 1 gives EditReadOnly. Every other value,
                // including 0 before any settings load, gives EditUpdate.
                return this.PeriodKindId == 1 ? RightType.EditReadOnly : RightType.EditUpdate;
            }
        }

        /// <summary>
        /// Obtient le type de droit à utiliser pour le champ d'affichage du prix de revient.
        /// </summary>
        [DependOn("DocumentId")]
        public RightType DisplayCostRightType
        {
            get
            {
                // The cost field is shown only for the machinery maintenance document and only
                // with the economic right. GetEntity's result is used without a null check, so
                // DocumentId must resolve to an existing document.
                bool canSee = this.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(this.DocumentId).Code == EnumHelperPV.StringValueOf(DocumentCodes.MachineryMaintenance);
                if (canSee && EquipmentMaintenancePrintingModule.HasEconomicRight)
                {
                    return RightType.EditReadOnly;
                }

                return RightType.None;
            }
        }
        #endregion

        #region Constructeur
        /// <summary>
        /// Initialise une instance de la classe <see cref="EquipmentMaintenancePrintingModule"/>.
        /// </summary>
        /// <param name="selectedEquipmentPrintingModule">Implémentation de la page d'impression de l'entrepôt machine utilisée par le module.</param>
        public EquipmentMaintenancePrintingModule(SelectedEquipmentModule selectedEquipmentPrintingModule)
        {
            // The kind is copied to the selected-equipment module before it is stored, so both
            // modules always share the same document kind.
            DocumentKind = DocumentKinds.Equipping;
            selectedEquipmentPrintingModule.DocumentKind = DocumentKind;
            SelectedEquipmentPrintingModule = selectedEquipmentPrintingModule;
            // The handler is attached through the shared DocumentIdProperty descriptor. It reloads
            // the saved settings each time DocumentId changes.
            DocumentIdProperty.Changed += this.DocumentIdProperty_Changed;
        }
        #endregion

        #region Evènements
        /// <summary>
        /// Gère l'évènement "Changed" de la propriété "DocumentIdProperty".
        /// </summary>
        /// <param name="sender">Source de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        private void DocumentIdProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            // Settings are loaded for the new document id at campaign level. If the call fails or
            // returns no value, the current period, dates and display flags stay as they are.
            BusinessResult<EquipmentMaintenancePrintingSettings> result = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadEquipmentMaintenancePrintingSettings(e.CurrentValue, PVContextLevel.Campaign);
            if (this.CheckBusinessResult(result) && result.Value != null)
            {
                var setting = result.Value;
                PeriodKindId = setting.PeriodKindId;
                StartingDate = setting.StartingDate;
                EndingDate = setting.EndingDate;
                DisplayCost = setting.DisplayCost;
                DisplayDepreciation = setting.DisplayDepreciation;
            }
        }
        #endregion

        #region Méthode protégées
        /// <summary>
        /// Sauvegarde les paramètres spécifiques du document à l'aide des settings propres au document.
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            // Without the economic right, cost display is forced off before saving, so a stored
            // true is never written back for such a user.
            if (!EquipmentMaintenancePrintingModule.HasEconomicRight)
            {
                DisplayCost = false;
            }

            // The ToDate values are saved rather than the raw dates. Empty dates are therefore
            // persisted as their computed defaults, one year back to today.
            EquipmentMaintenancePrintingSettings settings = new EquipmentMaintenancePrintingSettings()
            {
                DocumentId = DocumentId,
                PeriodKindId = PeriodKindId,
                StartingDate = StartingDateToDate,
                EndingDate = EndingDateToDate,
                DisplayCost = DisplayCost,
                DisplayDepreciation = DisplayDepreciation
            };
            // The save result is only passed to CheckBusinessResult; this method does not roll
            // back the values or retry.
            BusinessResult result = ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveEquipmentMaintenancePrintingSettings(settings);
            this.CheckBusinessResult(result);
        }
        #endregion

        #region Méthodes héritées
        /// <summary>
        /// Méthode d'événement d'impression, cette méthode doit être reliée à l'évènement 'PrepareParamChanged' de l'impression.
        /// </summary>
        /// <param name="sender">Source de l'évènement.</param>
        /// <param name="e">Donnée de l'évènement.</param>
        public void EquipmentSelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Any other parameter type is ignored, and the current selection and data are left
            // untouched.
            if (e.Param is not null && e.Param is DocumentPrintingParameters)
            {
                DocumentPrintingParameters param = (DocumentPrintingParameters)e.Param;

                // The order matters: the specific parameters and lookup document come first, then
                // the document parameters. The default filter settings read below come from those
                // document parameters.
                this.InitSpecificParameters(param);

                this.InitializeLookupDocumentPrinting(param.DocumentCode);

                SelectedEquipmentPrintingModule.DocumentParameters = SelectedEquipmentPrintingModule.InitializeDocumentParametersBase(param);

                //// Par defaut on recupère les equipements des paramétres par defaut
                if (param.SelectedIds.Count == 0 && SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count != 0)
                {
                    // Preselection happens only when the caller passed no ids and the default
                    // filter has farm groups. Only the first farm group is used, and only active
                    // equipment is loaded at farm level.
                    LookupEquipmentFilter equipmentFilter = new LookupEquipmentFilter();
                    equipmentFilter.FarmGroupIds = new System.Collections.Generic.List<Guid> { SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0] };
                    equipmentFilter.DataKinds = Common.DataKinds.Active;
                    equipmentFilter.LoadingLevel = LoadingLevel.Farm;

                    //// gérage des droits dans le filtre
                    SelectedEquipmentModule.NotShowCompanyInfilter(equipmentFilter);

                    var lookupEquipment = this.InstanceFor<Core.Equipment.LookupEquipmentDataProvider>().GetEntities(equipmentFilter);
                    if (this.CheckBusinessResult(lookupEquipment))
                    {
                        var lookupEquipmentEntities = lookupEquipment.Value.GetEnumerator();
                        // The selection is replaced only when the lookup succeeds. On failure the
                        // previous SelectedIds are kept.
                        SelectedEquipmentPrintingModule.SelectedIds = new System.Collections.Generic.List<Guid>();
                        while (lookupEquipmentEntities.MoveNext())
                        {
                            SelectedEquipmentPrintingModule.SelectedIds.Add(lookupEquipmentEntities.Current.Id);
                        }
                    }
                }
                else
                {
                    // The caller's list is assigned as is, including an empty list when no farm
                    // group is set.
                    SelectedEquipmentPrintingModule.SelectedIds = param.SelectedIds;
                }

                // The harvest year and company flag must be set before LoadData, which runs last
                // so it sees the final ids, year and flag.
                SelectedEquipmentPrintingModule.HarvestYearId = SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                SelectedEquipmentPrintingModule.NotShowCompanyEquipment = true;
                SelectedEquipmentPrintingModule.LoadData();
            }
        }

        /// <summary>
        /// Obtient le libellé d'une année.
        /// </summary>
        /// <param name="harvestId">Identifiant de la campagne.</param>
        /// <returns>Retourne le libellé de la campagne.</returns>
        public string GetHarvestLabelYear(Guid harvestId)
        {
            // The label stays empty when there is no selected-equipment module or the year id is
            // unknown. The resource is then formatted with an empty string.
            string label = string.Empty;
            if (SelectedEquipmentPrintingModule is not null)
            {
                // The year number is formatted with the invariant culture, so it never gets
                // culture-specific grouping.
                var yearLabel = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);
                if (yearLabel is not null)
                {
                    label = yearLabel.YearId.ToString(CultureInfo.InvariantCulture);
                }
            }

            return ApplicationResources.Instance.GetString("Core.Printing.EquipmentMaintenance.EquipmentMaintenancePrintingForm.HarvestLabel", label);
        }

        #endregion
    }
}
