/*
 * Event handlers that drive the crop editor: they set filters for the lookups, raise change flags,
 * rebuild export and residue values from the reference data, and handle Cancel and variety
 * deletion. A change of FertiCropId is the main calculation path. It loads the CropExport level if
 * it is missing, reads the conversion factors of the yield and residue-yield units, then fills the
 * meadow-export, residue and exported-straw rows of the current item. The _has…/_need… flags and
 * the deleted-id lists are shared with other parts of the class: these handlers set them, and
 * Cancel or a current-item switch resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class InputCropModule : PVModule<Common.List.Crop.Crop, CropView>
    {
        #region Event Handlers
        /// <summary>
        /// Filters the PAC specification lookup by the category and kind of the PAC crop chosen on
        /// the current description, and preselects the specification already stored. Without a PAC
        /// crop, only the year reset and the text filter apply.
        /// </summary>
        private void Initialize_LookupPACSpecification(object sender, InitializeLookupModuleEventArgs<LookupPACSpecificationFilter> e)
        {
            LookupPACCrop cropPac = null;
            // The harvest year is cleared on every call, so it never narrows the specification
            // list.
            e.Params.HarvestYear = null; 
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.CropDescription != null)
            {
                if (this.CurrentItems.CurrentItem.CropDescription.PACCropId.HasValue)
                {
                    // cropPac stays null unless the current item, its description and a PAC crop
                    // id all exist, so the block below runs only in that case.
                    cropPac = InstanceFor<LookupPACCropDataProvider>().GetEntity(this.CurrentItems.CurrentItem.CropDescription.PACCropId.Value);
                }
            }

            if (cropPac != null)
            {
                e.Params.PACSpecificationCategory = cropPac.PACSpecificationCategory;
                e.Params.PACSpecificationKindId = cropPac.PACSpecificationKindId;

                if (this.CurrentItems.CurrentItem != null)
                {
                    // CropDescription is not checked for null here because a non-null cropPac can
                    // only come from a non-null description.
                    if (this.CurrentItems.CurrentItem.CropDescription.PACSpecificationId.HasValue)
                    {
                        // Passes a single-element key set so the lookup opens with the stored
                        // specification selected.
                        e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.CropDescription.PACSpecificationId.Value };
                    }
                }

            }

            // mise à jour de la lookup en fonction du texte saisi
            if (e.FilterParams != null)
            {
                // Typed text gives a light load, filtered by the text of the criteria.
                e.Params.LoadingLevel = LoadingLevel.Low;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

            }
            else if (e.CurrentTrigger == InitializeTrigger.Declaration)
            {
                // Full loading is used only for the declaration trigger. Any other trigger without
                // typed text leaves the loading level unchanged.
                e.Params.LoadingLevel = LoadingLevel.High;
            }
        }

        private void CropDestinationIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Crop.CropDescription, CropDescriptionView, Nullable<int>> e)
        {
            // A new destination id may no longer be valid for the description.
            // ClearInvalidCropDestination works from the edited view.
            this.ClearInvalidCropDestination(e.EntityView);
        }

        private void PACCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Crop.CropDescription, CropDescriptionView, Guid?> e)
        {
            // Only records the change. The flag is cleared again when Cancel is previewed in
            // Manager_PreviewCommandExecuted.
            this._hasPACCropIdChanged = true;
        }

        private void Initialize_LookupResidues(object sender, InitializeLookupModuleEventArgs<LookupResiduesFilter> e)
        {
            // mise à jour de la lookup en fonction du texte saisi
            if (e.FilterParams != null)
            {
                // Same text-filter rule as the PAC specification lookup: typed text gives a light,
                // filtered load.
                e.Params.LoadingLevel = LoadingLevel.Low;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

            }
            else if (e.CurrentTrigger == InitializeTrigger.Declaration)
            {
                e.Params.LoadingLevel = LoadingLevel.High;
            }
        }

        private void Initialize_LookupCropDestination(object sender, InitializeLookupModuleEventArgs<LookupCropDestinationFilter> e)
        {
            // The destination lookup is set up only when a botanical species with an id is known.
            // Otherwise its parameters are left untouched, including the loading level and the
            // text filter.
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.CropDescription != null &&
                this.CurrentItems.CurrentItem.CropDescription.BotanicalSpecies != null)
            {
                if (this.CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.HasValue)
                {
                    // Limits the destinations to those of the current species before the text
                    // filter is applied.
                    e.Params.BotanicalSpeciesId = this.CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value;

                    // mise à jour de la lookup en fonction du texte saisi
                    if (e.FilterParams != null)
                    {
                        e.Params.LoadingLevel = LoadingLevel.Low;
                        e.Params.FilterValue = e.FilterParams.Criteria.ToString();

                    }
                    else if (e.CurrentTrigger == InitializeTrigger.Declaration)
                    {
                        e.Params.LoadingLevel = LoadingLevel.High;
                    }
                }
            }
        }

        private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Crop.CropDescription, CropDescriptionView, String> e)
        {
            // Only flags the name change. Cancel resets the flag.
            _hasCropNameChanged = true;
        }

        private void FertiCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Crop.CropDescription, CropDescriptionView, Guid> e)
        {
            // Test de changement de fertiCropId
            this._hasFertiCropIdChanged = true;
            // Chargement parresseux et ciblé de la crop correspondant à la description en cours d'édition (les services ne remontent pas les cultures déclarées)
            if (this.CurrentItems.CurrentItem.CropExport == null)
            {
                // CropExport is loaded lazily and only once it is needed, because the Calc…
                // methods below write into its rows and return early when it is null.
                this.LoadData(CropInfoLevels.CropExport);
            }
            // An empty id gives a null lookup (see GetLookupFertiCrop), and that null is passed as
            // is to the CropHelper referential readers.
            LookupFertiCrop lkpFertiCrop = this.GetLookupFertiCrop(e.CurrentValue);
            // Both factors default to 0 when the unit id is empty or the unit is not found. Every
            // computed value then becomes 0, or null where the reference value is null.
            decimal conversionQttyYield = 0.0M;
            decimal quantityConversion = 0.0M;
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.YieldUnitId))
            {
                LookupUnit yieldUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.EntityView.YieldUnitId);
                if (yieldUnit != null)
                {
                    conversionQttyYield = yieldUnit.Conversion;
                }
            }
            if (!GuidHelper.IsNullOrEmpty(e.EntityView.ResidueYieldUnitId))
            {
                LookupUnit quantityUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.EntityView.ResidueYieldUnitId);
                if (quantityUnit != null)
                {
                    quantityConversion = quantityUnit.Conversion;
                }
            }
            // Meadow exports and the residue/main-product rows are scaled by the yield unit's
            // conversion factor.
            this.CalcExports(CropHelper.GetMeadowExportsFromReferential(lkpFertiCrop), conversionQttyYield);
            // The residue dictionary is read once and shared by the residue and straw
            // calculations.
            Dictionary<CropResidues, CropHelper.CropResiduesValues> residueValues = CropHelper.GetResiduesFromReferential(lkpFertiCrop);
            this.CalcResidues(residueValues, conversionQttyYield);
            // Exported straws use the residue-yield unit's factor, not the yield unit's. For
            // example, reference N 0.5 with factor 1000 gives 500.
            this.CalcExportedStraws(residueValues, quantityConversion);
        }

        private LookupFertiCrop GetLookupFertiCrop(Guid fertiCropId)
        {
            LookupFertiCrop lkpFertiCrop = null;

            // An empty or null Guid skips the data-provider call and returns null.
            if (!GuidHelper.IsNullOrEmpty(fertiCropId))
            {
                lkpFertiCrop = this.InstanceFor<LookupFertiCropDataProvider>().GetEntity(fertiCropId);
            }
            return lkpFertiCrop;
        }

        /// <summary>
        /// Builds a destination-keyed dictionary of N/P/K values from the meadow-export rows the
        /// user entered. It has the same shape that CalcExports reads.
        /// </summary>
        private static Dictionary<CropDestination, CropHelper.CropResiduesValues> GetMeadowExportsFromUserData(CropExportView cropExportView)
        {
            // Controle de paramétres
            ParameterHelper.CheckNullParameter(cropExportView, "cropExportView");
            ParameterHelper.CheckNullParameter(cropExportView.MeadowExports, "cropExportView.MeadowExports");

            Dictionary<CropDestination, CropHelper.CropResiduesValues> meadowExports = new Dictionary<CropDestination, CropHelper.CropResiduesValues>();
            foreach (MeadowExportView meadowExport in cropExportView.MeadowExports)
            {
                // The numeric destination id is converted to text with the invariant culture and
                // then parsed into the enum, so parsing does not depend on the current culture.
                CropDestination cropDestination = EnumHelper.GetValueOfEnum<CropDestination>(meadowExport.CropDestinationId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // Dictionary.Add throws if two rows share a destination, so each destination must
                // appear at most once.
                meadowExports.Add(cropDestination, new CropHelper.CropResiduesValues(meadowExport.MeadowExportNValue, meadowExport.MeadowExportPValue, meadowExport.MeadowExportKValue));
            }

            return meadowExports;
        }

        /// <summary>
        /// Builds a residue-keyed dictionary from the user's residue rows, using the keys that
        /// CalcResidues and CalcExportedStraws read.
        /// </summary>
        private static Dictionary<CropResidues, CropHelper.CropResiduesValues> GetResiduesFromUserData(CropExportView cropExportView)
        {
            // Controle de paramétres
            ParameterHelper.CheckNullParameter(cropExportView, "cropExportView");
            ParameterHelper.CheckNullParameter(cropExportView.Residues, "cropExportView.Residues");

            Dictionary<CropResidues, CropHelper.CropResiduesValues> residues = new Dictionary<CropResidues, CropHelper.CropResiduesValues>();
            foreach (ResiduesView residuesView in cropExportView.Residues)
            {
                var cropResidues = EnumHelper.GetValueOfEnum<CropResidues>(residuesView.CropResidueId);
                // A Stray row becomes two entries: the straw quantity under Stray, and the
                // exported N/P/K under Exported. Rows of any other kind besides MainProduct are
                // ignored.
                if (cropResidues == Common.List.Crop.CropResidues.Stray)
                {
                    // The straw quantity goes into the N slot with P and K null, matching
                    // CalcResidues, which reads only ResidueNValue for Stray.
                    residues.Add(cropResidues, new CropHelper.CropResiduesValues(residuesView.ResiduesValue, null, null));
                    residues.Add(Common.List.Crop.CropResidues.Exported, new CropHelper.CropResiduesValues(residuesView.ResiduesNExportValue, residuesView.ResiduesPExportValue, residuesView.ResiduesKExportValue));
                }

                else if (cropResidues == Common.List.Crop.CropResidues.MainProduct)
                {
                    // MainProduct keeps its three N/P/K export values.
                    residues.Add(cropResidues, new CropHelper.CropResiduesValues(residuesView.MainProductNExportValue, residuesView.MainProductPExportValue, residuesView.MainProductKExportValue));
                }

            }

            return residues;
        }

        /// <summary>Calculate exports</summary>
        /// <param name="meadowExports">The meadow exports.</param>
        /// <param name="conversion">The conversion.</param>
        private void CalcExports(Dictionary<CropDestination, CropHelper.CropResiduesValues> meadowExports, decimal conversion)
        {
            // Writes nothing when CropExport or its meadow-export list is null or empty.
            if ((this.CurrentItems.CurrentItem.CropExport != null) && (this.CurrentItems.CurrentItem.CropExport.MeadowExports != null))
            {
                if (this.CurrentItems.CurrentItem.CropExport.MeadowExports.Any())
                {
                    CropDestination cropDestinationEnum;

                    foreach (MeadowExportView export in this.CurrentItems.CurrentItem.CropExport.MeadowExports)
                    {
                        // Same invariant-culture parse of the destination id as in
                        // GetMeadowExportsFromUserData.
                        cropDestinationEnum = EnumHelper.GetValueOfEnum<CropDestination>(export.CropDestinationId.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        // Si il ne s'agit pas du type "aucun"
                        if (cropDestinationEnum != CropDestination.None)
                        {
                            export.BeginEdit();
                            // The indexer needs every non-None destination found in the rows to be
                            // present in meadowExports. The ?. only covers a null entry, which
                            // yields null. Example: N 0.02 with factor 1000 gives 20.
                            export.MeadowExportNValue = meadowExports[cropDestinationEnum]?.ResidueNValue * conversion;
                            export.MeadowExportPValue = meadowExports[cropDestinationEnum]?.ResiduePValue * conversion;
                            export.MeadowExportKValue = meadowExports[cropDestinationEnum]?.ResidueKValue * conversion;
                        }
                    }
                }
            }
        }
        /// <summary>Calculate residues</summary>
        /// <param name="residueValues">The residue values.</param>
        /// <param name="conversion">The conversion.</param>
        private void CalcResidues(Dictionary<CropResidues, CropHelper.CropResiduesValues> residueValues, decimal conversion)
        {
            if ((this.CurrentItems.CurrentItem.CropExport != null) && (this.CurrentItems.CurrentItem.CropExport.Residues != null))
            {
                if (this.CurrentItems.CurrentItem.CropExport.Residues.Any())
                {
                    CropResidues cropResiduesEnum;

                    foreach (ResiduesView residues in this.CurrentItems.CurrentItem.CropExport.Residues)
                    {
                        // Only Stray and MainProduct rows are recalculated. Rows of any other kind
                        // are left unchanged.
                        cropResiduesEnum = EnumHelper.GetValueOfEnum<CropResidues>(residues.CropResidueId);
                        if (cropResiduesEnum == Common.List.Crop.CropResidues.Stray)
                        {
                            residues.BeginEdit();
                            // For Stray, only the quantity is computed, from the N slot of the
                            // reference entry.
                            residues.ResiduesValue = residueValues[cropResiduesEnum]?.ResidueNValue * conversion;
                        }
                        else if (cropResiduesEnum == Common.List.Crop.CropResidues.MainProduct)
                        {
                            residues.BeginEdit();
                            // The main product's N, P and K are each scaled by the same yield
                            // conversion factor.
                            residues.MainProductNExportValue = residueValues[cropResiduesEnum]?.ResidueNValue * conversion;
                            residues.MainProductPExportValue = residueValues[cropResiduesEnum]?.ResiduePValue * conversion;
                            residues.MainProductKExportValue = residueValues[cropResiduesEnum]?.ResidueKValue * conversion;
                        }
                    }
                }
            }
        }

        /// <summary>Calculates the exported straws.</summary>
        /// <param name="residueValues">The residue values.</param>
        /// <param name="conversion">The conversion.</param>
        private void CalcExportedStraws(Dictionary<CropResidues, CropHelper.CropResiduesValues> residueValues, decimal conversion)
        {
            // Returns early when CropExport is missing or has no residue rows.
            if ((this.CurrentItems.CurrentItem.CropExport == null) || this.CurrentItems.CurrentItem.CropExport.Residues.IsNullOrEmpty())
            {
                return;
            }

            foreach (ResiduesView residues in this.CurrentItems.CurrentItem.CropExport.Residues)
            {
                // Rows are matched by the literal code "EXPORTED", and rows whose residue kind
                // parses to None are skipped.
                if (residues.Code.Equals("EXPORTED") && (EnumHelper.GetValueOfEnum<CropResidues>(residues.CropResidueId) != CropResidues.None))
                {
                    residues.BeginEdit();
                    // Reads the Exported entry, which must be present in residueValues for any
                    // matching row.
                    residues.ResiduesNExportValue = residueValues[Common.List.Crop.CropResidues.Exported]?.ResidueNValue * conversion;
                    residues.ResiduesPExportValue = residueValues[Common.List.Crop.CropResidues.Exported]?.ResiduePValue * conversion;
                    residues.ResiduesKExportValue = residueValues[Common.List.Crop.CropResidues.Exported]?.ResidueKValue * conversion;
                }
            }
        }

        /// <summary> Load LoadingValu On Visible CropExportView  </summary>
        private void CropExportProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputCrop.CropView> e)
        {
            // The CropExport level is loaded when the export view becomes visible. This is the
            // same load the FertiCropId handler triggers on demand.
            this.LoadData(CropInfoLevels.CropExport);
        }
        /// <summary>Handles the Notified event of the InputCropModule control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CropFooterNotifierEventArgs"/> instance containing the event data.</param>
        private void InputCropModule_Notified(object sender, CropFooterNotifierEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only the Red level blocks the command. Other levels leave CanExecute as it was.
            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Red:
                    e.CanExecute = false;
                    break;
            }
        }

        private void InputCropModule_Notified(object sender, VarietyFooterNotifierEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Red:
                    e.CanExecute = false;
                    break;
            }
        }

        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            // Cancel drops the pending variety and growth-stage deletions and the three change
            // flags, so they do not carry over to the next edit.
            if (e.Command.Equals(UIModuleManager.CancelCommand))
            {
                if (this._hasDeletedGrowthStages)
                {
                    this._hasDeletedGrowthStages = false;
                    this._deletedGrowthStages.Clear();
                }
                if (this._hasDeletedVarieties)
                {
                    this._hasDeletedVarieties = false;
                    this._deletedVarietiesIds.Clear();
                }
                this._hasCropNameChanged = false;
                this._hasFertiCropIdChanged = false;
                this._hasPACCropIdChanged = false;
            }

            // Deletion of varieties is handled by ManageVarietiesDelete. Delete commands on other
            // parameters pass through.
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                if (e.Parameter is ListView<VarietyView>)
                {
                    this.ManageVarietiesDelete();
                    // Stops the default delete from also running on the variety list.
                    e.CanExecute = false;
                }
            }
        }

        private void ManageVarietiesDelete()
        {
            // The ids are taken from the current selection. Nothing happens if nothing is selected
            // or the user does not confirm.
            IEnumerable<Guid> selectedVrtIids = this.CurrentItems.CurrentItem.Varieties.SelectedItems.Select((item) => item.Id);

            if (selectedVrtIids.Any())
            {
                if (DialogBox.Confirm(new VarietyDeleteManager(this.CurrentItems.CurrentItem.Varieties.SelectedItems).GetDeleteRequestMessage(false)) == System.Windows.MessageBoxResult.OK)
                {
                    // The service reports, per id, whether the variety is in use. A failed result
                    // is passed on through ThrowBusinessResult.
                    BusinessResult<Dictionary<Guid, bool>> result = ServiceProviderHelper<IVarietyService>.Instance.IsUsed(selectedVrtIids);
                    if (result.IsSuccess)
                    {
                        List<VarietyView> deletedIds = new List<VarietyView>();
                        foreach (KeyValuePair<Guid, bool> item in result.Value)
                        {
                            VarietyView deleteVariety = this.CurrentItems.CurrentItem.Varieties.First((i) => i.Id == item.Key);
                            // Unused varieties are queued for deletion and stay selected, so
                            // RemoveSelectedItems removes them from the list.
                            if (item.Value == false)
                            {
                                this._deletedVarietiesIds.Add(item.Key);
                            }
                            else
                            {
                                // A variety in use is deselected so it survives
                                // RemoveSelectedItems. Further down it is only hidden.
                                deleteVariety.IsSelected = false;
                                deletedIds.Add(deleteVariety);
                            }
                        }

                        // The deletion flag reflects whether any id is queued, including ids
                        // queued by earlier deletes that were not cancelled.
                        this._hasDeletedVarieties = this._deletedVarietiesIds.Count > 0 ? true : false;
                        if (this.CurrentItems.CurrentItem.Varieties.SelectedItems.Count > 0)
                        {
                            this.CurrentItems.CurrentItem.Varieties.RemoveSelectedItems();
                        }

                        foreach (var deletedId in deletedIds)
                        {
                            deletedId.BeginEdit();
                            // Hiding marks the in-use variety through its visibility state instead
                            // of removing it.
                            deletedId.IsVisible = Services.SoapApi.SoapApiUnitHelper.UnitState.Hidden;
                        }
                    }
                    else
                    {
                        this.ThrowBusinessResult(result);
                    }
                }
            }
        }

        private void CurrentItemsProperty_PreviewCurrentItemChange(object sender, PreviewCurrentItemChangeEventArgs<CropView> e)
        {
            // When a refresh is pending, the cached Varieties collection on the event's item
            // entity is dropped, and the flag is reset so this happens only once.
            if (this._needRefreshVarieties)
            {
                e.CurrentItem.Entity.Varieties = null;
                this._needRefreshVarieties = false;
            }

            // Growth stages follow the same one-shot rule as varieties.
            if (this._needRefreshGrowthStages)
            {
                e.CurrentItem.Entity.GrowthStages = null;
                this._needRefreshGrowthStages = false;
            }
        }

        /// <summary>
        /// Initialize Lookup
        /// </summary>
        private void InputCropModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e) 
        {
            // mise à jour de la lookup en fonction du texte saisi
            if (e.FilterParams != null)
            {
                // The botanical species lookup uses the same text-filter and declaration loading
                // rule as the other lookups.
                e.Params.LoadingLevel = LoadingLevel.Low;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

            }
            else if (e.CurrentTrigger == InitializeTrigger.Declaration)
            {
                e.Params.LoadingLevel = LoadingLevel.High;
            }
        }
        #endregion
    }
}
