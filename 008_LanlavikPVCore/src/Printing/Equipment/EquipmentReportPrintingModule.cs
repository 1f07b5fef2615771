using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.EquipmentSelection;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Collections.Generic;
using PagebreakKind = Lanlavik.PV.Engine.Printing.EquipmentReportPageBreak;

namespace Lanlavik.PV.Core.Printing.Equipment
{
    /// <summary>
    ///     Classe EquipmentReportPrintingModule.
    /// </summary>
    public class EquipmentReportPrintingModule : EquipmentSelectionPrintingModule
    {
        #region Property descriptions

        /// <summary>
        ///     Représente la description propriété <see cref="PageBreakKindId" />.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, short>
        PageBreakKindIdProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, short>("PageBreakKindId");

        /// <summary>
        ///     Représente la description propriété <see cref="StartingDate" />.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, System.Nullable<System.DateTime>>
        StartingDateProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, System.Nullable<System.DateTime>>("StartingDate");

        /// <summary>
        ///     Représente la description propriété <see cref="EndingDate" />.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, System.Nullable<System.DateTime>> EndingDateProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, System.Nullable<System.DateTime>>("EndingDate");

        /// <summary>
        ///     Représente la description de la propriété <see cref="PeriodKindId" />.
        /// </summary>
        public static readonly ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, int> PeriodKindIdProperty = new ViewBase<DocumentParametersBase>.ViewValueProperty<EquipmentReportPrintingModule, int>("PeriodKindId");

        #endregion

        #region Public properties

        /// <summary>
        ///     Obtient ou définit l'identifiant du saut de page.
        /// </summary>
        /// <value>L'identifiant de la mise en page.</value>
        public short PageBreakKindId
        {
            get { return GetValue(PageBreakKindIdProperty); }
            set { SetValue(PageBreakKindIdProperty, value); }
        }

        /// <summary>
        ///     Obtient ou définit la date de début.
        /// </summary>
        /// <value>La date de début.</value>
        public System.Nullable<System.DateTime> StartingDate
        {
            get { return GetValue(StartingDateProperty); }
            set { SetValue(StartingDateProperty, value); }
        }

        /// <summary>
        ///     Obtient ou définit la date de fin.
        /// </summary>
        /// <value>La date de fin.</value>
        public System.Nullable<System.DateTime> EndingDate
        {
            get { return GetValue(EndingDateProperty); }
            set { SetValue(EndingDateProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initialise une nouvelle d'instance de la classe <see cref="EquipmentReportPrintingModule" />.
        /// </summary>
        public EquipmentReportPrintingModule(SelectedEquipmentModule selectedEquipmentPrintingModule)
        {
            // The document kind is pushed to the selection module so both modules print the same
            // kind of document; change one and the other must follow.
            DocumentKind = DocumentKinds.EquipmentReport;
            selectedEquipmentPrintingModule.DocumentKind = DocumentKind;
            SelectedEquipmentPrintingModule = selectedEquipmentPrintingModule;
            // Handlers are attached to the static property description, so every instance adds its
            // own handlers and none are removed here.
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
            DocumentIdProperty.Changing += DocumentIdProperty_Changing;
        }
        private void DocumentIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, System.Guid> e)
        {
        }
        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, System.Guid> e)
        {
            LookupDocument lookupDocument = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription)
                .GetEntity(e.CurrentValue);

            // The saved settings are looked up by the new document id, so a period or page break
            // saved for one document never carries over to another.
            BusinessResult<EquipmentReportPrintingSettings> businessResult =
                ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadEquipmentReportPrintingSettings(e.CurrentValue, PVContextLevel.Printing);
            CheckBusinessResult(businessResult);
            // When nothing was saved for this document, the period, page break and dates keep
            // their previous values.
            if (businessResult?.Value != null)
            {
                EquipmentReportPrintingSettings settings = businessResult.Value;
                PeriodKindId = settings.PeriodKindId;

                // The summary equipment report always prints with no page break, and the user
                // cannot change it; every other document takes the saved page break.
                if (lookupDocument != null && lookupDocument.Code == EnumHelperPV.StringValueOf(DocumentCodes.EquipmentReport))
                {
                    //Pour le droit équipement résumé, ne pas avoir le choix de la pagination de l'utilisateur, imposer Pas de saut de page
                    PageBreakKindId = (short)PagebreakKind.None;
                    PageBreakRightType = RightType.NotAccessible;
                }
                else
                {
                    PageBreakKindId = settings.PageBreak;
                    PageBreakRightType = RightType.ReadOnly;
                }
                // Saved dates are restored only while the filter preview is being changed.
                // Otherwise the dates are cleared, so the DateToDate getters fall back to the
                // default last-year range.
                if (!ChangeFilterPreviewExecuting)
                {
                    StartingDate = null;
                    EndingDate = null;

                }
                else
                {
                    StartingDate = settings.StartingDate;
                    EndingDate = settings.EndingDate;
                }
            }
        }


        #endregion

        #region Public methods

        /// <inheritdoc />
        protected override void SaveSpecificParameters()
        {
            // The dates are saved through the ToDate getters, so an empty date is stored as its
            // default (today minus 366 days, or today), never as null.
            var parameters = new EquipmentReportPrintingSettings
            {
                DocumentId = DocumentId,
                PeriodKindId = PeriodKindId,
                PageBreak = PageBreakKindId,
                StartingDate = StartingDateToDate,
                EndingDate = EndingDateToDate
            };
            ServiceProviderHelper<IPrintingSettingsService>.Instance.
                SaveEquipmentReportPrintingSettings(parameters, out BusinessResult businessResult);
            CheckBusinessResult(businessResult);
        }
        /// <summary>
        ///     Evènement a appeler lors de l'émission d'un évènement de changement du  param du formulaire
        ///     parent de saisie des équipements
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void EquipmentSelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // The "is" test already rejects null, so the null check adds nothing.
            if (e.Param != null && e.Param is DocumentPrintingParameters)
            {
                var param = (DocumentPrintingParameters)e.Param;
                // The steps run in this order: settings, then document, then selection parameters.
                // SelectedIds and HarvestYearId read DocumentParameters, which must be built
                // first.
                InitSpecificParameters(param);
                InitializeLookupDocumentPrinting(param.DocumentCode);
                SelectedEquipmentPrintingModule.DocumentParameters = SelectedEquipmentPrintingModule.InitializeDocumentParametersBase(param);
                // With no explicit selection, every selectable equipment of the first default farm
                // group is selected. Any other farm groups in the filter are ignored.
                if (param.SelectedIds.Count == 0 && SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count != 0)
                {
                    // Chargez les équipements selectionnés
                    var lookupFilter = new Common.Equipment.LookupEquipmentFilter
                    {
                        FarmGroupIds = new List<System.Guid> { SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0] },
                        DataKinds = Common.DataKinds.Selectable,
                        LoadingLevel = LoadingLevel.Child
                    };
                    var equipment = InstanceFor<Core.Equipment.LookupEquipmentDataProvider>()
                        .GetEntities(lookupFilter);

                    // If the lookup fails, SelectedIds keeps its previous value rather than being
                    // emptied.
                    if (CheckBusinessResult(equipment))
                    {
                        System.Collections.Generic.IEnumerator<Common.Equipment.LookupEquipment> enumer = equipment.Value.GetEnumerator();
                        SelectedEquipmentPrintingModule.SelectedIds = new List<System.Guid>();
                        while (enumer.MoveNext())
                        {
                            SelectedEquipmentPrintingModule.SelectedIds.Add((enumer.Current.Id));
                        }
                    }
                }
                else
                {
                    SelectedEquipmentPrintingModule.SelectedIds = param.SelectedIds;
                }
                SelectedEquipmentPrintingModule.HarvestYearId =
                    SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                // Loading runs last, after the ids and harvest year are set, so it works on the
                // final selection.
                SelectedEquipmentPrintingModule.LoadData();
            }
        }
        /// <summary>
        ///     Obtient ou définit le type de période.
        /// </summary>
        /// <value>Le type de période.</value>
        public int PeriodKindId
        {
            get { return GetValue(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }
        #endregion

        #region details/harvest

        /// <summary>
        ///     Obtient ou définit une valeur indiquant si le lot est moisson, sinon c'est détail.
        /// </summary>
        /// <value><c>true</c> si le lot est moisson; sinon, <c>false</c>.</value>
        [DependOn(nameof(PeriodKindId))]
        public bool IsHarvest
        {
            // IsHarvest and IsDateToDate are two views of PeriodKindId that bind to radio buttons.
            // Setting either one to false selects the other kind.
            get { return PeriodKindId == (int)Contracts.PeriodKind.Harvest; }
            set { PeriodKindId = value ? (int)Contracts.PeriodKind.Harvest : (int)Contracts.PeriodKind.DateToDate; }
        }


        /// <summary>
        ///     Obtient ou définit une valeur indiquant si le lot est date à date.
        /// </summary>
        /// <value><c>true</c> si le lot est date à date; sinon, <c>false</c>.</value>
        [DependOn(nameof(PeriodKindId))]

        public bool IsDateToDate
        {
            get { return PeriodKindId == (int)Contracts.PeriodKind.DateToDate; }
            set { PeriodKindId = value ? (int)Contracts.PeriodKind.DateToDate : (int)Contracts.PeriodKind.Harvest; }
        }

        /// <summary>
        ///     Obtient ou définit le Droit sur la periode.
        /// </summary>
        /// <value>Droit sur la periode.</value>
        [DependOn(nameof(PeriodKindId))]
        public RightType DateToDateRightType
        {
            get
            {
                // The date fields are only editable for a date-to-date period; for a harvest
                // period they are hidden.
                return PeriodKindId == (int)Contracts.PeriodKind.DateToDate ? RightType.ReadOnly : RightType.NotAccessible;
            }
        }

        /// <summary>
        /// Obtient ou définit le Droit sur la mise en page. 
        /// </summary>
        [DependOn(nameof(DocumentId))]
        public RightType PageBreakRightType { get; set; }

        /// <summary>
        ///     Obtient ou définit la date de début.
        /// </summary>
        /// <value>La date de début.</value>
        [DependOn(nameof(StartingDate))]
        public System.Nullable<System.DateTime> StartingDateToDate
        {
            get
            {
                if (!StartingDate.HasValue)
                {
                    // With no start date the range defaults to one year back. For example, if
                    // today is 10 March, the start is 366 days before that. This default also
                    // covers leap years.
                    return System.DateTime.Today.AddDays(-366);
                }
                return StartingDate;
            }
            set { StartingDate = value; }
        }

        /// <summary>
        ///     Obtient ou définit la date de fin.
        /// </summary>
        /// <value>La date de fin.</value>
        [DependOn(nameof(EndingDate))]
        public System.Nullable<System.DateTime> EndingDateToDate
        {
            get
            {
                if (!EndingDate.HasValue)
                {
                    return System.DateTime.Today;
                }
                return EndingDate;
            }
            set { EndingDate = value; }
        }

        #endregion

        #region page break
        /// <summary>
        ///     Obtient ou définit une valeur indiquant s'il n'y a pas de saut de page.
        /// </summary>
        /// <value><c>true</c> pour pas de saut de page; sinon, <c>false</c>.</value>
        [DependOn(nameof(PageBreakKindId))]
        public bool IsNothing
        {
            get { return PageBreakKindId == (short)PagebreakKind.None; }
            // Clearing IsNothing selects a page break for each farm, and clearing IsEachFarm
            // selects no break. Only these two kinds can be reached from here.
            set { PageBreakKindId = value ? (short)PagebreakKind.None : (short)PagebreakKind.EachSite; }
        }

        /// <summary>
        ///     Obtient ou définit une valeur indiquant s'il y aura un saut de page entre chaque fiche exploitation.
        /// </summary>
        /// <value><c>true</c> pour un sait de page entre chaque fiche exploitation; sinon, <c>false</c>.</value>
        [DependOn(nameof(PageBreakKindId))]
        public bool IsEachFarm
        {
            get { return PageBreakKindId == (short)PagebreakKind.EachSite; }
            set { PageBreakKindId = value ? (short)PagebreakKind.EachSite : (short)PagebreakKind.None; }
        }
        #endregion

        #region HarvestLabel
        /// <summary>
        /// Représentant l'année de la moisson
        /// </summary>
        public string HarvestLabel
        {
            get
            {
                // The harvest year of the current default filter takes priority. The selection
                // module's year is used only when the filter has none.
                return DefaultFilterModule.CurrentItem != null && !DefaultFilterModule.CurrentItem.HarvestYearId.IsNullOrEmpty() ?
                    GetHarvestLabelYear(DefaultFilterModule.CurrentItem.HarvestYearId) :
                    GetHarvestLabelYear(SelectedEquipmentPrintingModule.HarvestYearId);
            }
        }

        /// <summary>
        /// La valeur du label
        /// </summary>
        /// <param name="harvestId"></param>
        /// <returns></returns>
        public string GetHarvestLabelYear(System.Guid harvestId)
        {
            // If the module or the year is not found, the label is still formatted, with an empty
            // year.
            string harvestLabelYear = string.Empty;
            if (SelectedEquipmentPrintingModule != null)
            {
                var harvestYear = InstanceFor<List.HarvestYear.LookupHarvestYearDataProvider>(List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription)
                    .GetEntity(harvestId);
                if (harvestYear != null)
                {
                    // The invariant culture keeps the year as plain digits, for example 2023,
                    // whatever the user's locale.
                    harvestLabelYear = harvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return ApplicationResources.Instance.GetString("Core.Printing.Equipment.EquipmentPrintingForm.HarvestLabel", harvestLabelYear);
        }

        #endregion
    }
}
