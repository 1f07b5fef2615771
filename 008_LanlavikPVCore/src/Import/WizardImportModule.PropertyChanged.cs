/*
 * Keeps the import wizard's dependent values in step with what the user edits, and creates the
 * wizard manager that drives step navigation. InitiPropertyChanged attaches handlers to Changed
 * events of view property descriptors. Those handlers then edit the module's CurrentItem: the
 * current recognition rows under IEAssociations, the VisualImportOpt visual options, or the
 * IEConverter. Several handlers fetch lookup data providers through InstanceFor and copy values
 * from the entity found, and one clears a provider's cache before querying it. InitWizardManager
 * only attaches handlers to the manager's cancel, next, previous and finish events.
 */
using Lanlavik.Common;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Report;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Supply;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Module associated with be WizardImport control.
    /// </summary>
    public partial class WizardImportModule
        : UIItemModule<ImportParameters, WizardImport.ImportParametersView>
    {
        #region Init PropertyChanged

       /// <summary>
        /// Init PropertyChanged.
        /// </summary>
        private void InitiPropertyChanged()
        {
            // Each subscription is made on a property descriptor reached through the view type,
            // not on a view instance, so the handlers find the data they change through
            // CurrentItem or through the event args.
            WizardImport.IEParametersBaseView<ImportParameters>.IdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<ImportParameters, WizardImport.IEParametersBaseView<ImportParameters>, Guid>>(IdProperty_Changed);
            WizardImport.FileTransportParametersView.FilePathProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<FileTransportParameters, WizardImport.FileTransportParametersView, string>>(FilePathProperty_Changed);
            WizardImport.IEConverterView.VisualSRSCountryIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<IEConverter, WizardImport.IEConverterView, int>>(VisualSRSCountryIdProperty_Changed);
            WizardImport.IEConverterView.VisualSrsIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<IEConverter, WizardImport.IEConverterView, int>>(VisualSrsIdProperty_Changed);
            // A layer change re-selects the converter's object kind from the kinds allowed for
            // that layer.
            WizardImport.IEConverterView.LayerProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<IEConverter, WizardImport.IEConverterView, string>>(LayerProperty_Changed);
            WizardImport.VisualImportOptionView.FertilizerIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<VisualImportOption, WizardImport.VisualImportOptionView, Guid>>(FertilizerIdProperty_Changed);
            // A change of intra-plot data kind rebuilds the column header rows, and any header
            // edit (two subscriptions below) re-validates all of those rows.
            WizardImport.VisualImportOptionView.IntraPlotDataKindProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<VisualImportOption, WizardImport.VisualImportOptionView, IntraPlotDataKinds>>(IntraPlotDataKindProperty_Changed);
            WizardImport.ColumnHeaderFertiElementView.ColumnHeaderProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<ColumnHeaderFertiElement, WizardImport.ColumnHeaderFertiElementView, string>>(ColumnHeaderProperty_Changed);
            WizardImport.SupplyRecognitionView.SupplyCategoryEnumProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<SupplyRecognition, WizardImport.SupplyRecognitionView, SupplyCategories>>(SupplyCategoryEnumProperty_Changed);

            // PPR 448-Erreur sur la recherchedu lien direct associé à la ferme
            WizardImport.PlotRecognitionView.PlotIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<PlotRecognition, WizardImport.PlotRecognitionView, Guid?>>(PlotIdProperty_Changed);

        }

        /// <summary>
        /// Handles the Changed event of the PlotIdProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs&lt;Lanlavik.PV.Common.Import.PlotRecognition, Lanlavik.PV.Core.Import.WizardImport.PlotRecognitionView, System.Nullable&lt;System.Guid&gt;&gt;"/> instance containing the event data.</param>
        private void PlotIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotRecognition, WizardImport.PlotRecognitionView, Guid?> e)
        {
            // Only the InitialValueCached trigger is handled; any other trigger leaves the
            // recognized plot row untouched.
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.InitialValueCached)
            {
                // A null id is skipped, and so is the Guid parsed from the Imported recognition
                // value; only other ids are looked up in the main plot provider below.
                if (e.CurrentValue.HasValue && e.CurrentValue != new Guid(EnumHelperPV.StringValueOf(RecoImported.Imported)))
                {
                    // Reprise des valeurs de la parcelle sélectionnée.
                    CurrentItem.IEAssociations.RecoPlots.CurrentItem.BeginEdit();

                    // The provider is resolved by its ContextDescription key, not by Description
                    // as other handlers here do.
                    LookupMainPlotDataProvider lookupMainPlotDataProvider = InstanceFor<LookupMainPlotDataProvider>(LookupMainPlotDataProvider.ContextDescription);

                    // The current recognized plot row takes the farm of the plot that was picked.
                    // The row was put in edit mode just above, so this change belongs to that
                    // edit.
                    CurrentItem.IEAssociations.RecoPlots.CurrentItem.FarmId = lookupMainPlotDataProvider.GetEntity(e.CurrentValue.Value).FarmId;
                }
            }
        }
    
        /// <summary>
        /// Handles the Changed event of the SupplyCategory control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs&lt;Lanlavik.PV.Common.Import.SupplyRecognition, Lanlavik.PV.Core.Import.WizardImport.SupplyRecognitionView, Lanlavik.PV.Common.Supply.SupplyCategories&gt;"/> instance containing the event data.</param>
        private void SupplyCategoryEnumProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyRecognition, WizardImport.SupplyRecognitionView, Lanlavik.PV.Common.Supply.SupplyCategories> e)
        {
            // As with plots, only the InitialValueCached trigger causes the supply row to be
            // changed.
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.InitialValueCached)
            {
                // Edit mode is opened before both assignments so that they belong to the same edit
                // of the current supply row.
                CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BeginEdit();

                // The category enum is stored as its integer value on the recognition row.
                CurrentItem.IEAssociations.RecoSupplies.CurrentItem.SupplyCategory = (int)e.CurrentValue;
                // Clearing BusinessId keeps a supply chosen under the previous category from
                // staying attached after the category changes.
                CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BusinessId = null;
            }
        }


        /// <summary>
        /// Handles the ColumnHeaderProperty changed event. 
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">UpdatablePropertyChangedEventArgs&lt;ColumnHeaderFertiElement, ColumnHeaderFertiElementView, string&gt;</param>
        private void ColumnHeaderProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ColumnHeaderFertiElement, WizardImport.ColumnHeaderFertiElementView, string> e)
        {
            // Every header row is re-validated, not only the edited one, so each row's validation
            // state reflects the whole current set of headers.
            foreach (var element in CurrentItem.VisualImportOpt.ColumnHeaderFertiElement)
            {
                // Validation runs with the current UI culture.
                element.Module.Validate(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Handles the IntraPlotDataKindProperty changed event. 
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">UpdatablePropertyChangedEventArgs&lt;VisualImportOption, VisualImportOptionView, IntraPlotDataKinds&gt;</param>
        private void IntraPlotDataKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<VisualImportOption, WizardImport.VisualImportOptionView, IntraPlotDataKinds> e)
        {
            // The list is emptied for every kind, so a kind other than the two handled below ends
            // with no header rows.
            e.EntityView.ColumnHeaderFertiElement.Clear();
            // BilanFertiPlots gets three rows, labelled N, P and K in that order from resource
            // strings.
            if (e.EntityView.IntraPlotDataKind == IntraPlotDataKinds.BilanFertiPlots)
            {
                // The rows are added in one call. The indexed assignments that follow assume the
                // rows sit at positions 0 onward, which holds because the list was just cleared.
                e.EntityView.ColumnHeaderFertiElement.AddRangeEntityWithoutMove(
                new List<WizardImport.ColumnHeaderFertiElementView>
                {
                    new WizardImport.ColumnHeaderFertiElementView(),
                    new WizardImport.ColumnHeaderFertiElementView(),
                    new WizardImport.ColumnHeaderFertiElementView()
                });
                // SetValueWithoutEdit sets the element label directly, without the edit cycle used
                // for user changes.
                e.EntityView.ColumnHeaderFertiElement[0].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.NElement"));
                e.EntityView.ColumnHeaderFertiElement[1].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.PElement"));
                e.EntityView.ColumnHeaderFertiElement[2].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.KElement"));
            }
            else if (e.EntityView.IntraPlotDataKind == IntraPlotDataKinds.BilanMineralPlots)
            {
                // BilanMineralPlots gets five rows instead: P, K, Ca, Mg and pH at indexes 0 to 4.
                // It has no N row.
                e.EntityView.ColumnHeaderFertiElement.AddRangeEntityWithoutMove(
                new List<WizardImport.ColumnHeaderFertiElementView>
                {
                    new WizardImport.ColumnHeaderFertiElementView(),
                    new WizardImport.ColumnHeaderFertiElementView(),
                    new WizardImport.ColumnHeaderFertiElementView(),
                    new WizardImport.ColumnHeaderFertiElementView(),
                    new WizardImport.ColumnHeaderFertiElementView()
                });
                e.EntityView.ColumnHeaderFertiElement[0].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.PElement"));
                e.EntityView.ColumnHeaderFertiElement[1].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.KElement"));
                e.EntityView.ColumnHeaderFertiElement[2].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.CaElement"));
                e.EntityView.ColumnHeaderFertiElement[3].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.MgElement"));
                // The last row is the pH column, so this list holds more than fertilizer elements.
                e.EntityView.ColumnHeaderFertiElement[4].SetValueWithoutEdit(WizardImport.ColumnHeaderFertiElementView.FertilizerElementProperty, ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.pH"));
            }

            // Defaults are applied after the rows are rebuilt, whatever the kind, including when
            // the list was left empty.
            SetDefaultValues();
        }
        /// <summary>
        /// Handles the FertilizerIdProperty changed event. 
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">UpdatablePropertyChangedEventArgs&lt;VisualImportOption, VisualImportOptionView, Guid&gt;</param>
        private void FertilizerIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<VisualImportOption, WizardImport.VisualImportOptionView, Guid> e)
        {
            // The supply lookup is initialized directly, with a null sender and a new empty filter
            // args, before the key lookup below.
            Initialize_LookupSupply(null, new InitializeLookupModuleEventArgs<LookupSupplyFilter>());
            // KeyToEntity can return null. In that case the nutrient contents and unit keep their
            // previous values.
            LookupSupply lookupSupply = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).KeyToEntity(e.CurrentValue);
            // si pour un produit organique, les NPK sont mis à NULL.
            if (lookupSupply != null)
            {
                // The changes are wrapped in BeginEdit and EndEdit so that the visual option is
                // committed once, with all four fields set together.
                CurrentItem.VisualImportOpt.BeginEdit();
                CurrentItem.VisualImportOpt.VisualNContent = string.Empty;
                CurrentItem.VisualImportOpt.VisualPContent = string.Empty;
                CurrentItem.VisualImportOpt.VisualKContent = string.Empty;
                // The contents are formatted with the current culture. For example, an N value of
                // 12.5 shows as "12,5" under a French culture and as "12.5" under an English one.
                CurrentItem.VisualImportOpt.VisualNContent = lookupSupply.FertilizerComponentDataSet.Description.N.ToString(CultureInfo.CurrentCulture);
                CurrentItem.VisualImportOpt.VisualPContent = lookupSupply.FertilizerComponentDataSet.Description.P2O5.ToString(CultureInfo.CurrentCulture);
                CurrentItem.VisualImportOpt.VisualKContent = lookupSupply.FertilizerComponentDataSet.Description.K2O.ToString(CultureInfo.CurrentCulture);
                // The fertilizer unit follows the selected supply's unit symbol.
                CurrentItem.VisualImportOpt.FertiUnit = lookupSupply.UnitSymbol;
                CurrentItem.VisualImportOpt.EndEdit();
            }
        }

       /// <summary>
        /// Handles the LayerProperty changed event. 
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">UpdatablePropertyChangedEventArgs&lt;IEConverter, IEConverterView, string&gt;</param>
        private void LayerProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<IEConverter, WizardImport.IEConverterView, string> e)
        {
            // The layer is read from the converter's current Layer value, not from the event's
            // CurrentValue.
            LookupLayerDXF lookupLayerDXF = InstanceFor<LookupLayerDXFDataProvider>(LookupLayerDXFDataProvider.ContextDescription).GetEntity(CurrentItem.IEConverter.Layer);

            // The object business kind provider is cleared and its cache dropped, so the query
            // below uses the new layer's object kinds instead of results cached for an earlier
            // layer.
            InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).Clear();
            InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).ClearCache();

            // The filter combines the module's _sheetBusinessKindId with the object kinds of the
            // selected DXF layer, and asks for all types at the Filtered loading level.
            LookupObjectBusinessKindFilter filter = new LookupObjectBusinessKindFilter() { SheetBusinessKindId = _sheetBusinessKindId, ObjectKinds = lookupLayerDXF.ObjectKinds, AllType = true, LoadingLevel = LoadingLevel.Filtered };

            // Only the first returned kind is used: the loop assigns it and then breaks. If no
            // kind matches, VisualObjectKindId keeps its previous value.
            foreach (LookupObjectBusinessKind businessKind in InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntities(filter).Value)
            {
                CurrentItem.IEConverter.VisualObjectKindId = businessKind.Id;
                break;
            }
        }

        /// <summary>
        /// Handles the Changed event of the VisualSrsIdProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs&lt;Lanlavik.PV.Common.Import.IEConverter, Lanlavik.PV.Core.Import.WizardImport.IEConverterView, System.Int32&gt;"/> instance containing the event data.</param>
        private void VisualSrsIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<IEConverter, WizardImport.IEConverterView, int> e)
        {
            // The SRS is looked up from the converter's VisualSrsId, read from CurrentItem rather
            // than from the event args.
            LookupSrs lookupGeoSystem = InstanceFor<LookupSrsDataProvider>(LookupSrsDataProvider.Description).GetLookupSrs(CurrentItem.IEConverter.VisualSrsId);

            // Write access to the SRS geographic override is granted only when the SRS is flagged
            // IsGeoSystem. A null lookup is treated the same as a non-geographic system.
            if (lookupGeoSystem != null && lookupGeoSystem.IsGeoSystem)
            {
                SrsGeoOverrideRightType = RightType.ReadAndWrite;
            }
            else
            {
                // With RightType.None, the override is denied for projected or unknown systems.
                SrsGeoOverrideRightType = RightType.None;
            }
        }
        #endregion

        #region Init WizardManager

        /// <summary>
        /// Creates the wizard manager and subscribes to its events.
        /// </summary>
        private void InitWizardManager()
        {
            // A new manager replaces the current WizardManager, and every handler below is
            // attached to that new instance.
            WizardManager = new WizardManager();
            // Cancelling goes through a can-execute check, then a cancellable preview, then the
            // executed handler, which receives finish-style args.
            WizardManager.CanCancelExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanCancelExecute);
            WizardManager.PreviewCancelExecuted += new CancelEventHandler(WizardManager_PreviewCancelExecuted);
            WizardManager.CancelExecuted += new EventHandler<WizardFinishEventArgs>(WizardManager_CancelExecuted);
            WizardManager.CanFinishExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanFinishExecute);
            WizardManager.CanNextExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanNextExecute);
            // Moving forward has a can-execute check and a NextExecuted handler. Moving back has a
            // can-execute check and an AfterPrevious handler.
            WizardManager.NextExecuted += new EventHandler(WizardManager_NextExecuted);
            WizardManager.CanPreviousExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanPreviousExecute);
            WizardManager.AfterPrevious += new EventHandler(WizardManager_AfterPrevious);
            // Finishing is guarded by CanFinishExecute and completes through FinishExecuted, with
            // the same args type used for cancelling.
            WizardManager.FinishExecuted += new EventHandler<WizardFinishEventArgs>(WizardManager_FinishExecuted);
        }

        #endregion

    }
}
