/*
 * Lets the user pick several farms for an export and lists the chosen ones. The form owns a
 * SelectedFarmExportModule, created before the markup so it already exists while that is built,
 * and loads it once the form is loaded. ShowSelectionLookupCommand opens a modal multi-selection
 * farm lookup that starts from the module's SelectedIds. The lookup's Initialize event is used to
 * load farms at the strong level and to limit them to the default companies. The list is reloaded
 * only when the lookup returns a different selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Export.Control
{
    /// <summary>
    /// Interaction logic for SelectedFarmExportForm.xaml
    /// </summary>
    public partial class SelectedFarmExportForm : Lanlavik.Progiciel.Windows.UIForm
    {
        #region Commands fields

        private DelegateCommand _showSelectionLookupCommand;

        #endregion

        #region Commands definition

        public DelegateCommand ShowSelectionLookupCommand
        {
            get
            {
                if (_showSelectionLookupCommand is null)
                {
                    // Created on first access and then reused, so every binding gets the same
                    // command instance.
                    _showSelectionLookupCommand = new DelegateCommand(nameof(ShowSelectionLookupCommand), typeof(SelectedFarmExportForm), ShowSelectionLookupCommand_Execute);
                }
                return _showSelectionLookupCommand;
            }
        }

        #endregion

        #region Commands handlers
        private void ShowSelectionLookupCommand_Execute(object parameter)
        {
            ShowSelectionLookup();
        }
        #endregion

        #region Methods
        private void InitializeModule()
        {
            Module = new SelectedFarmExportModule();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Module de l'écran.
        /// </summary>
        public SelectedFarmExportModule Module
        {
            // The module is stored in the base form's InternalModule, and the getter casts it, so
            // only a SelectedFarmExportModule may be placed there.
            get => (SelectedFarmExportModule)InternalModule;
            set => InternalModule = value;
        }
        #endregion

        #region Builder
        /// <summary>
        /// Création une instance de la classe <see cref="SelectedFarmExportForm"/>.
        /// </summary>
        public SelectedFarmExportForm()
        {
            InitializeModule();
            InitializeComponent();
            Loaded += FrameworkElement_Loaded;
        }

        #endregion

        #region Events handling

        /// <summary>
        /// Appeler le fenêtre modal de multi-sélection des exploitations
        /// </summary>

        private void ShowSelectionLookup()
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(this.Module);
            lookupHelper.KindId = "LookupFarmModal";
            lookupHelper.IsMultiSelection = true;
            // The current selection is passed as the starting keys, so the lookup opens with the
            // current farms already selected.
            lookupHelper.SelectedKeys = Module.SelectedIds;

            UILookupModuleBase<LookupFarmModule, LookupFarm, LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>.LookupEvents[lookupHelper].Initialize += this.SelectedFarmForm_Initialize;
            // Show blocks until the modal lookup closes, and SelectedKeys then holds the user's
            // choice, which is why it is read right after.
            lookupHelper.Show();
            // The comparison is order-sensitive. The same farms in another order count as a change
            // and trigger a reload, while an identical list skips the data request.
            if (!Module.SelectedIds.SequenceEqual((List<Guid>)lookupHelper.SelectedKeys))
            {
                Module.SelectedIds = (List<Guid>)lookupHelper.SelectedKeys;
                Module.LoadData();
            }
        }

        private void SelectedFarmForm_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Strong;
            // The company filter is applied only when the default settings list at least one
            // company. With none, CompanyIds on the lookup parameters is left as it was.
            if (PVContextManager.DefaultFilterSettings.CompanyIds != null && PVContextManager.DefaultFilterSettings.CompanyIds.Count > 0)
            {
                e.Params.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
            }
        }
        #endregion

        #region Loading
        private void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            Module.LoadData();
        }
        #endregion
    }
}
