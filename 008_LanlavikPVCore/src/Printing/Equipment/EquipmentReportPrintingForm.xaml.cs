using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Printing.Equipment
{
    /// <summary>
    /// Logique d'interaction pour EquipmentReportPrintingForm.xaml
    /// </summary>
    public partial class EquipmentReportPrintingForm : UIForm
    {
        #region Membres privés

        private UIContentPresenter _selectionPresenter;

        #endregion

        #region Propriétés

        public EquipmentReportPrintingModule Module
        {
            get { return (EquipmentReportPrintingModule)InternalModule; }
        }

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur par défaut (sans filtres enregistrés).
        /// </summary>
        public EquipmentReportPrintingForm()
        {
            InitEquipmentReportForm(null, null);
        }

        /// <summary>
        /// Surcharge du constructeur afin de pouvoir utiliser les filtres en cours.
        /// </summary>        
        /// <param name="mainFormatState">Contient l'état des colonnes.</param>
        /// <param name="defaultFilterSettings">Filtres actuellement utilisés dans la mainForm.</param>
        public EquipmentReportPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitEquipmentReportForm(mainFormatState, defaultFilterSettings);
        }

        #endregion

        #region Methodes privées

        /// <summary>
        /// Initialisation du formulaire Rapport parc matériel.
        /// </summary>
        /// <param name="mainFormatState">Contient l'état des colonnes.</param>
        /// <param name="defaultFilterSettings">Filtres actuellement utilisés dans la mainForm.</param>
        private void InitEquipmentReportForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();
            SelectedEquipmentForm selectedEquipmentPrintingForm = InitializeSelectedEquipmentPrintingForm(mainFormatState);
            InitializeModule(selectedEquipmentPrintingForm);

            DefaultDialogHostButton = DialogHostButton.Close;

            if (defaultFilterSettings != null)
            {
                // With filters coming from the main form the scope is read-only; without them a
                // new editable filter module is created.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Farm, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
            }           

            xPrintingChoiceControl.DataContext = Module;
            PrepareParamChanged += Module.EquipmentSelectionPrintingFormPrepareParamChanged;
            Closing += EquipmentReportPrintingForm_Closing;

            InitDefaultFilterModule();
            // Every selected farm group is used to scope the farms; an empty or missing FarmGroupIds
            // list gives no farm. InitDefaultFilterModule must run first so the filter control is bound.
            Module.DefaultFilterModule.Entity.CurrentItem.FarmIds = (Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds ?? new List<Guid>()).SelectMany(id => GetFarmIdsForFarmGroupId(id)).Distinct().ToList();
            // Limits the farm choice to farms of the selected groups, matching the farm ids set
            // just above.
            Module.DefaultFilterModule.Entity.CurrentItem.DisplayOnlyFarmsOfFarmGroups = true;
            // The selection module shares the same FarmGroupIds list instance as the filter.
            selectedEquipmentPrintingForm.Module.FarmGroupIds = Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds;
        }

        private List<Guid> GetFarmIdsForFarmGroupId(Guid farmGroupId)
        {
            // A failed lookup yields an empty list instead of an error to the caller.
            List<Guid> list = new List<Guid>();
            var farmParams = new LookupFarmFilter
            {
                FarmGroupIds = new List<Guid> { farmGroupId },
                DataKinds = DataKinds.CurrentPlanDataKind,
                LoadingLevel = LoadingLevel.Simple
            };
            // Only farms of the current plan data kind are loaded, at the simple level.
            var farmsResult = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(farmParams);
            if (Module.CheckBusinessResult(farmsResult))
            {
                list.AddRange(farmsResult.Value!.Select((LookupFarm item) => item.Id));
            }
            return list;
        }

        /// <summary>
        /// Evènement déclenché à la fermeture de la forme, permet de fermer les formes filles avant la forme mère.
        /// </summary>
        /// <param name="sender">Forme principale de rapport matériel.</param>
        /// <param name="e">Evènement de fermeture de la forme.</param>
        private void EquipmentReportPrintingForm_Closing(object? sender, CancelEventArgs e)
        {
            // Closing is cancelled when any child form in the selection presenter refuses to
            // close, so children always close before this form.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        /// <summary>
        /// Initialisation du module de la forme de sélection du rapport matériel.
        /// </summary>
        /// <param name="mainFormatState">Contient l'état des colonnes.</param>
        private SelectedEquipmentForm InitializeSelectedEquipmentPrintingForm(MainFormatState mainFormatState)
        {
            // The presenter must exist before the module is built, because the module is created
            // from this child form's module.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            var selectedEquipmentPrintingForm = new SelectedEquipmentForm(mainFormatState);
            _selectionPresenter.Show(selectedEquipmentPrintingForm);

            return selectedEquipmentPrintingForm;
        }

        /// <summary>
        /// Initialisation du module de la forme de rapport matériel.
        /// </summary>
        /// <param name="selectedEquipmentPrintingForm">Sélection du matériel à imprimer.</param>
        private void InitializeModule(SelectedEquipmentForm selectedEquipmentPrintingForm)
        {
            // Initialisation du module d'impression
            InternalModule = new EquipmentReportPrintingModule(selectedEquipmentPrintingForm.Module);
        }

        /// <summary>
        /// Initialisation du module du contrôle gérant le périmètre.
        /// </summary>
        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // Company and farm group choices are hidden here, so the scope passed from the main
            // form cannot be changed in this form.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = Lanlavik.Rights.RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Lanlavik.Rights.RightType.None;

            Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }

        /// <summary>
        /// Evènement lors de changement des filtres par défaut par le controle des filtres
        /// </summary>
        /// <param name="sender">Module du contrôle gérant le périmètre.</param>
        /// <param name="e">Evènement lors de changement des filtres par défaut du périmètre.</param>
        private void DefaultFilterModule_FilterChanged(object? sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // A harvest year change updates the radio label and both places where the selection
            // module keeps the year, so they stay in step.
            ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId);
            Module.SelectedEquipmentPrintingModule.DocumentParameters!.DefaultFilterSettings!.HarvestYearId = e.ChangedFilters.HarvestYearId;
            Module.SelectedEquipmentPrintingModule.HarvestYearId = e.ChangedFilters.HarvestYearId;
        }
        #endregion
    }
}
