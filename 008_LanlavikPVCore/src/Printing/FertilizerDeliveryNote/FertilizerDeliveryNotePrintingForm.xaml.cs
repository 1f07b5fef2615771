/*
 * Runs the fertilizer delivery note printing dialog. A selection view is shown inside a content
 * presenter, and a printing module is built around that view's module. Settings passed in by the
 * caller are shown read-only at plot level and flag the selection as opened from the delivery note
 * form; without them an editable filter module is used. Filter changes go to the printing module
 * and into the selection module, and the dialog stays open while the hosted selection content
 * refuses to close. When the filter names farm groups but no farms, the farms of those groups are
 * looked up.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.FertilizerDeliveryNoteSelection;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Printing.FertilizerDeliveryNote
{
    /// <summary>
    /// Logique d'interaction pour FertilizerDeliveryNotePrintingForm.xaml
    /// </summary>
    public partial class FertilizerDeliveryNotePrintingForm
    {
        /// <summary>
        /// Created in InitializeSelectedFertilizerDeliveryNotePrintingForm; the Closing handler
        /// uses it to close the hosted selection view.
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        /// <summary>
        /// Le module de la vue principale.
        /// </summary>
        public new FertilizerDeliveryNotePrintingModule Module
        {
            // Null until InitializeModule has run, because the getter only casts the base
            // InternalModule.
            get { return (FertilizerDeliveryNotePrintingModule)base.InternalModule; }
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="FertilizerDeliveryNotePrintingForm"/>.
        /// </summary>
        public FertilizerDeliveryNotePrintingForm()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="FertilizerDeliveryNotePrintingForm"/>.
        /// </summary>
        public FertilizerDeliveryNotePrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();
            // The selection view must exist before InitializeModule, because the printing module
            // is built from the view's module.
            var selectedFertilizerDeliveryNotePrintingForm = InitializeSelectedFertilizerDeliveryNotePrintingForm(mainFormatState, defaultFilterSettings);
            InitializeModule(selectedFertilizerDeliveryNotePrintingForm);

            // A null settings argument, as passed by the parameterless constructor, marks the
            // selection as not opened from the delivery note form.
            if (defaultFilterSettings == null)
            {
                selectedFertilizerDeliveryNotePrintingForm.Module.FromFertilizerDeliveryNoteForm = false;
            }
            else
            {
                selectedFertilizerDeliveryNotePrintingForm.Module.FromFertilizerDeliveryNoteForm = true;
            }

            DefaultDialogHostButton = DialogHostButton.None;

            if (defaultFilterSettings != null)
            {
                // Caller-supplied settings are wrapped in a module built with the ReadOnly option
                // at plot context level.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Plot, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
            }


            xPrintingChoiceControl.DataContext = Module;

            // Subscribed only after the printing module exists, since the handler belongs to it.
            PrepareParamChanged += Module.FertilizerDeliveryNoteSelectionPrintingFormPrepareParamChanged;
            Closing += FertilizerDeliveryNotePrintingForm_Closing;

            // Must follow the assignment of DefaultFilterModule, because it binds the filter
            // control to that module and subscribes to its events.
            InitDefaultFilterModule();

            // Example: with FarmIds empty and FarmGroupIds holding two groups, FarmIds becomes the
            // ids of every farm the lookup returns for those groups; if both lists are null or
            // empty, nothing changes.
            if (Module.DefaultFilterModule.Entity.CurrentItem.FarmIds == null || Module.DefaultFilterModule.Entity.CurrentItem.FarmIds.Count == 0)
            {
                if (Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds != null && Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds.Count > 0)
                {
                    Module.DefaultFilterModule.Entity.CurrentItem.FarmIds =
                        GetFarmIdsFromFarmGroupIds(Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds);
                }
            }
        }

        /// <summary>
        /// Initialisation du DefaultFilterModule
        /// </summary>
        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = 0; //on met RightType.NONE, car le droit est défini dans le module
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = 0; //on met RightType.NONE, car le droit est défini dans le module
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
            Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }
        /// <summary>
        /// Copies the harvest year and farm ids of the changed filter into the selection module.
        /// </summary>
        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            Module.SelectedFertilizerDeliveryNoteModule.HarvestYearId = e.ChangedFilters.HarvestYearId;
            Module.SelectedFertilizerDeliveryNoteModule.FarmIds = e.ChangedFilters.FarmIds;
        }
        /// <summary>
        /// Hands the proposed filter to the printing module while the change is still pending.
        /// </summary>
        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            Module.DefaultFilterChanging(e.ProposedValue);
        }


        private void FertilizerDeliveryNotePrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // The dialog stays open while the selection presenter reports that its content could
            // not be closed.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        /// <summary>
        /// Méthode permettant d'instancier la vue de la sélection des bons de livraison d'engrais.
        /// </summary>
        /// <returns>Une vue de sélection des bons de livraison d'engrais.</returns>
        private SelectedFertilizerDeliveryNoteForm InitializeSelectedFertilizerDeliveryNotePrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // The presenter wraps xSelectedEntitiesContentPresenter, the XAML area where the
            // selection view is displayed.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

            SelectedFertilizerDeliveryNoteForm selectedFertilizerDeliveryNotePrintingForm = null;

            // The selection form stays hosted by the presenter; it is returned and its module
            // used afterwards.
            selectedFertilizerDeliveryNotePrintingForm = new SelectedFertilizerDeliveryNoteForm(mainFormatState, defaultFilterSettings);
            _selectionPresenter.Show(selectedFertilizerDeliveryNotePrintingForm);

            return selectedFertilizerDeliveryNotePrintingForm;
        }

        private void InitializeModule(SelectedFertilizerDeliveryNoteForm selectedFertilizerDeliveryNotePrintingForm)
        {
            // The printing module receives the selection module, stores it and gives it its
            // document kind.
            InternalModule = new FertilizerDeliveryNotePrintingModule(selectedFertilizerDeliveryNotePrintingForm.Module);
        }

        private List<System.Guid> GetFarmIdsFromFarmGroupIds(List<System.Guid> farmGroupIds)
        {
            var lstFarmIds = new List<System.Guid>();

            // Requests farm-local data at minimal loading level, restricted to the given groups.
            var lookupFarmFilter = new Lanlavik.PV.Common.Third.Farm.LookupFarmFilter()
            {
                FarmGroupIds = farmGroupIds,
                DataKinds = DataKinds.FarmLocal,
                LoadingLevel = LoadingLevel.Minimal,
            };

            var businessResult = Module.InstanceFor<Core.Third.Farm.LookupFarmDataProvider>(Core.Third.Farm.LookupFarmDataProvider.Description).GetEntities(lookupFarmFilter);
            // If CheckBusinessResult rejects the result, the returned list stays empty, so FarmIds
            // stays empty too.
            if (Module.CheckBusinessResult(businessResult))
            {
                lstFarmIds.AddRange(businessResult.Value.Select(item => item.Id));
            }

            return lstFarmIds;
        }
    }
}
