/*
 * Drives a crop lookup list: it loads crops through a data provider, shows them by name, and turns
 * a chosen reference crop into a user crop, saved through the input crop service.
 * AddUserDataEntity builds the new crop from the reference entry. It copies its description, fills
 * PAC and export defaults from other providers, validates it, saves it, then swaps the reference
 * entry for the user copy in the provider. A modal command creates a crop from scratch and
 * broadcasts the new id through the crop footer notifier. The shared _eventArgs ties that command
 * to CanAddOverrideRightType, whose getter sets the CanExecute flag the command later reads. A
 * format-state handler applies saved sort columns.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupCropModule : LookupReferentialModule<LookupCropModule, Lanlavik.PV.Common.List.Crop.LookupCrop, LookupCropView, Guid,  Lanlavik.PV.Common.List.Crop.LookupCropFilter>
    {
        #region ViewCommand

        #region AddCropCommand Command

        /// <summary>
        /// Registers the command under the AddCropCommand name and binds it to the static handler
        /// below, which receives the owning module through e.EntityView.
        /// </summary>
        public static readonly ViewCommandProperty<LookupCropModule> AddCropCommandProperty = new ViewCommandProperty<LookupCropModule>(nameof(AddCropCommand), AddCropCommandProperty_Execute);

        /// <summary>
        /// Traitements de la commande Ajouter une culture d'utilisateur
        /// </summary>
        public ViewCommand AddCropCommand
        {
            get { return GetValue(AddCropCommandProperty); }
        }

        /// <summary>
        /// Static handler, so it reaches module state through e.EntityView, including its private
        /// _eventArgs. CanExecute there is written only by the CanAddOverrideRightType getter, so
        /// nothing happens until that getter has run and granted the right.
        /// </summary>
        private static void AddCropCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupCropModule> e)
        {
            if (e.EntityView._eventArgs.CanExecute)
            {
                // The level stays Save while the modal form is open and drops to None once the
                // user confirms.
                e.EntityView._eventArgs.NotifierLevel = FooterNotifierLevel.Save;

                InputCropDetailControl inputCropDetailForm = new InputCropDetailControl();
                InputCropModule module = new InputCropModule();
                // When the lookup parameters ask for it, the crop description visibility field is
                // limited to viewing in the input form.
                if (e.EntityView.Entity.Params.IsVisibleDisable)
                {
                    module.CropDescriptionIsVisibleRightType = RightType.View;
                }
                module.AddingAttachmentKind = e.EntityView.Entity.Params.AttachmentKind;

                // A blank current item must exist before the form is bound, since the form edits
                // module.CurrentItems.CurrentItem.
                module.CurrentItems.Add();
                inputCropDetailForm.DataContext = module.CurrentItems;

                UIModalForm modalForm = new UIModalForm(module, inputCropDetailForm, ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.InputCropForm.NewCropTitle"))
                {
                    MaxHeight = 350
                };

                // Listeners are notified only when the dialog closes with OK and the saved item
                // carries a non-empty id; a cancelled dialog raises nothing.
                if (modalForm.ShowDialog(false) == DialogResult.OK)
                {
                    e.EntityView._eventArgs.NotifierLevel = FooterNotifierLevel.None;

                    if (module.CurrentItems.CurrentItem != null)
                    {
                        if (module.CurrentItems.CurrentItem.Id != Guid.Empty)
                        {
                            e.EntityView._eventArgs.CommandParameter = e.Parameter;
                            e.EntityView._eventArgs.NotifierLevel = FooterNotifierLevel.None;

                            // Listeners on the crop footer notifier receive the new crop id
                            // together with the original command parameter, through the same
                            // notifier description used by CanAddOverrideRightType.
                            e.EntityView._eventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id.Value;
                            e.EntityView.InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notify(e.EntityView._eventArgs);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Notifications de l'IHM 
        /// </summary>
        private CropFooterNotifierEventArgs _eventArgs = new CropFooterNotifierEventArgs();

        #endregion

        /// <summary>
        /// Subscribing here means saved sort columns are applied each time the manager loads a
        /// format state for this module.
        /// </summary>
        public LookupCropModule()
        {
            Manager.LoadFormatState += Manager_LoadFormatState;
        }


        /// <summary>
        /// Getter des droits
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            // Asks the crop footer listeners, at Add level, whether adding is allowed; any
            // listener can veto by clearing args.CanExecute. If none vetoes, the creation right of
            // function "91" decides. The outcome is also stored in _eventArgs.CanExecute for
            // AddCropCommand, so reading this property has a side effect. Example: listeners allow
            // and function "91" grants creation, so the result is Creation and the command is
            // enabled; a veto gives None and leaves it disabled.
            get
            {
                RightType value = RightType.None;

                CropFooterNotifierEventArgs args = new CropFooterNotifierEventArgs();
                args.NotifierLevel = FooterNotifierLevel.Add;
                args.CanExecute = true;
                this.InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notify(args);
                // Reset before the check so a refused or vetoed request also disables the command,
                // even if an earlier read had enabled it.
                _eventArgs.CanExecute = false;

                if (args.CanExecute)
                {
                    _eventArgs.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91");

                    value = _eventArgs.CanExecute ? RightType.Creation : RightType.None;
                }

                return value;
            }
        }

        public static RightType OFAGCropCodeRightType 
        {
            // Gives Creation only when function "245" exists and its own right is exactly
            // Creation; a missing function or any lesser right gives None.
            get
            {
                RightType value = RightType.Creation;

                if (FunctionManager.Instance.GetFunction("245") == null || FunctionManager.Instance.GetFunction("245").RightType != RightType.Creation)
                {
                    return RightType.None;
                }

                return value;
            }
        }

        public static RightType CodePACRightType
        {
            // Same rule as OFAGCropCodeRightType, applied to function "138".
            get
            {
                RightType value = RightType.Creation;

                if (FunctionManager.Instance.GetFunction("138") == null || FunctionManager.Instance.GetFunction("138").RightType != RightType.Creation)
                {
                    return RightType.None;
                }

                return value;
            }
        }

        /// <summary>
        /// The display text of a row is the crop name.
        /// </summary>
        protected override string ViewToText(LookupCropView view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Loads with the module's current filter parameters, then passes the business result to
        /// ThrowBusinessResult before returning the crops.
        /// </summary>
        protected override IEnumerable<Lanlavik.PV.Common.List.Crop.LookupCrop> LoadEntities()
        {
            BusinessResult businessResult;
            IEnumerable<Lanlavik.PV.Common.List.Crop.LookupCrop> entities = InstanceFor<LookupCropDataProvider>().GetEntities(Params.Entity, out businessResult);
            ThrowBusinessResult(businessResult);
            return entities;
        }

        protected override Lanlavik.PV.Common.List.Crop.LookupCrop KeyToEntity(Guid key)
        {
            return InstanceFor<LookupCropDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Returns the new user lookup entry, or null when any step reports violations, which are
        /// then carried in businessResult. Steps run in order: defaults, copied description, PAC
        /// specification, aspect copy, export defaults, ferti-crop overlay, required-field check,
        /// save, provider swap. The export and ferti-crop steps run only while businessResult is
        /// still a success, so a failed PAC lookup also skips them.
        /// </summary>
        protected override Lanlavik.PV.Common.List.Crop.LookupCrop AddUserDataEntity(Lanlavik.PV.Common.List.Crop.LookupCrop referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            Lanlavik.PV.Common.List.Crop.LookupCrop addedUserData = null;
            Lanlavik.PV.Common.List.Crop.Crop crop = new Lanlavik.PV.Common.List.Crop.Crop();

            // Defaults go in first so that the copied fields below override them; crop.Id must be
            // set by this step, since its .Value is read later.
            CropRule.InitializeCropDefaultValues(crop);

            crop.CropDescription.BotanicalSpecies.Id = referentialEntity.BotanicalSpeciesId;
            crop.CropDescription.BotanicalSpecies.Name = referentialEntity.BotanicalSpeciesName;
            crop.CropDescription.BotanicalSpecies.UnitId = referentialEntity.BotanicalSpeciesUnitId;
            crop.CropDescription.ImageId = referentialEntity.ImageId;
            crop.CropDescription.IsPerennial = referentialEntity.IsPerennial;
            // A new user crop always starts visible.
            crop.CropDescription.IsVisible = (short)1;
            crop.CropDescription.Name = referentialEntity.Name;
            // Keeps the reference crop id as the national id, linking the user crop to its
            // reference entry.
            crop.CropDescription.NationalId = referentialEntity.Id;
            crop.CropDescription.YieldUnitId = referentialEntity.YieldUnitId;
            crop.CropDescription.FertiCropId = referentialEntity.FertiCropId;
            crop.CropDescription.PACCropId = referentialEntity.PACCropId;
            crop.CropDescription.MinistryCode = referentialEntity.MinistryCode;
            // A missing residue yield becomes 0 rather than staying null.
            crop.CropDescription.ResidueYield = referentialEntity.ResidueYield.HasValue ? referentialEntity.ResidueYield.Value : 0;
            crop.CropDescription.ResidueYieldUnitId = referentialEntity.ResidueYieldUnitId;
            crop.CropDescription.IsExportMethodWithCropResidue = referentialEntity.IsExportMethodWithCropResidue;
            crop.CropDescription.IsExportedGrapeStalks = referentialEntity.IsExportedGrapeStalks;
            crop.CropDescription.OFAGCropId = referentialEntity.OFAGCropId;
            crop.CropDescription.NormCropId = referentialEntity.NormCropId;

            if (crop.CropDescription.PACCropId.HasValue)
            {
                LookupPACCropDataProvider lookupPACCropDataProvider = InstanceFor<LookupPACCropDataProvider>();
                Lanlavik.PV.Common.List.Crop.LookupPACCropFilter lookupPACCropFilter = new Lanlavik.PV.Common.List.Crop.LookupPACCropFilter();
                // A key-level load of just the one PAC crop is enough to read its default
                // specification; if nothing comes back, PACSpecificationId keeps the value set by
                // the defaults.
                lookupPACCropFilter.LoadingLevel = LoadingLevel.EntityKeys;
                lookupPACCropFilter.IdsToLoad = new HashSet<Guid> { crop.CropDescription.PACCropId.Value };
                var lookupPACCrops = lookupPACCropDataProvider.GetEntities(lookupPACCropFilter, out var lookupPACCropBusinessResult);
                businessResult.Merge(lookupPACCropBusinessResult);
                if (lookupPACCrops.IsNotNullOrEmpty())
                {
                    crop.CropDescription.PACSpecificationId = lookupPACCrops.First().DefaultPACSpecificationId;
                }
            }

            // An aspect is only looked up when the reference crop has one; a found aspect is copied
            // and registered so the user crop gets its own aspect rather than the referential one.
            var aspect = referentialEntity.AspectId.HasValue ? InstanceFor<AspectDataProvider>().AspectFromId(referentialEntity.AspectId.Value, true) : null;
            if (aspect != null)
            {
                Aspect convertedAspect = new Aspect(aspect);
                InstanceFor<AspectDataProvider>().Add(convertedAspect);
                crop.CropDescription.Aspect = convertedAspect;
            }

            // The service supplies default export rows for the crop's yield unit, residue unit and
            // botanical species; SetExportValues then overwrites them with ferti-crop figures.
            var loadCropExportResult = ServiceProviderHelper<IInputCropService>.Instance.LoadCropExport(crop.Id.Value, crop.CropDescription.YieldUnitId, crop.CropDescription.ResidueYieldUnitId, crop.CropDescription.BotanicalSpecies.Id);
            businessResult.Merge(loadCropExportResult);
            if (businessResult.IsSuccess)
            {
                if (loadCropExportResult.Value != null)
                {
                    crop.CropExport = loadCropExportResult.Value;
                    LookupFertiCropDataProvider lookupFertiCropDataProvider = InstanceFor<LookupFertiCropDataProvider>();
                    Lanlavik.PV.Common.List.Crop.LookupFertiCropFilter lookupFertiCropFilter = new Lanlavik.PV.Common.List.Crop.LookupFertiCropFilter();
                    // Loads only the ferti crop copied from the reference, at key level and
                    // limited to normal data.
                    lookupFertiCropFilter.IdsToLoad = new HashSet<Guid> { crop.CropDescription.FertiCropId };
                    lookupFertiCropFilter.DataKinds = DataKinds.Normal;
                    lookupFertiCropFilter.LoadingLevel = LoadingLevel.EntityKeys;
                    IEnumerable<Lanlavik.PV.Common.List.Crop.LookupFertiCrop> lookupFertiCrop = lookupFertiCropDataProvider.GetEntities(lookupFertiCropFilter, out var lookupFertiCropBusinessResult);
                    businessResult.Merge(lookupFertiCropBusinessResult);
                    if (businessResult.IsSuccess && lookupFertiCrop != null && lookupFertiCrop.Any())
                    {
                        Lanlavik.PV.Common.List.Crop.LookupFertiCrop lookupFertiCropFirst = lookupFertiCrop.First();
                        // Both units come from the unit provider. Export values are written only
                        // if the yield unit is found; a missing residue unit skips just the straw
                        // values.
                        LookupUnit lookupUnit = InstanceFor<LookupUnitDataProvider>().GetEntity(crop.CropDescription.YieldUnitId);
                        LookupUnit residuesUnit = InstanceFor<LookupUnitDataProvider>().GetEntity(crop.CropDescription.ResidueYieldUnitId);
                        if (lookupUnit != null)
                        {
                            SetExportValues(crop, lookupFertiCropFirst, lookupUnit, residuesUnit);
                        }
                    }
                }
            }

            // Adds any missing required field as a violation to businessResult, judged with the
            // rights of function "13"; the save happens only when there are none.
            new CropRule().CheckRequiredCropFields(crop, FunctionManager.Instance.GetFunction("13"), businessResult);
            if (businessResult.HasViolations() == false)
            {
                BusinessResult<Guid?> result = ServiceProviderHelper<IInputCropService>.Instance.AddCrop(crop, CropInfoLevels.Default);
                if (result.HasViolations() == false)
                {
                    // The lookup entry is a deep copy of the reference row, keyed by the new crop
                    // id, with the copied aspect and with dates and objective yield cleared.
                    addedUserData = referentialEntity.DeepCopy();
                    addedUserData.Id = crop.Id.Value;
                    addedUserData.AspectId = crop.CropDescription.Aspect.Id;
                    addedUserData.EstimatedHarvestDate = null;
                    addedUserData.EstimatedSowingDate = null;
                    // Zero marks the row as user data, so IsReferentialEntity returns false for
                    // it.
                    addedUserData.IsReferential = 0;
                    addedUserData.ObjectiveYield = 0;
                    // The reference row is removed and the user row added, so the provider holds
                    // the user crop in place of the one it came from.
                    InstanceFor<LookupCropDataProvider>().RemoveEntity(referentialEntity.Id);
                    InstanceFor<LookupCropDataProvider>().AddEntity(addedUserData);
                }
                else
                {
                    businessResult.Merge(result);
                }
            }

            return addedUserData;
        }

        /// <summary>
        /// Overwrites matching rows in the crop export with ferti-crop values multiplied by a unit
        /// conversion factor. Rows are found by residue id or destination id, and a row missing
        /// from the export is simply skipped. Null ferti-crop values stay null through
        /// GetConvertedResidue.
        /// </summary>
        private static void SetExportValues(Lanlavik.PV.Common.List.Crop.Crop crop, Lanlavik.PV.Common.List.Crop.LookupFertiCrop lookupFertiCrop, LookupUnit lookupUnit, LookupUnit residuesUnit)
        {
            if (crop.CropExport.Residues != null)
            {
                // Residue row: residue value comes from exported residues N, main-product N/P/K
                // from buried or burned residues, all scaled by the yield unit.
                var residue1 = crop.CropExport.Residues.Find(item => item.CropResidueId == Lanlavik.PV.Common.List.Crop.CropResidues.Residue.GetNumericValue());
                if (residue1 != null)
                {
                    residue1.ResiduesValue = GetConvertedResidue(lookupFertiCrop.ExportedResiduesN, lookupUnit.Conversion);
                    residue1.MainProductNExportValue = GetConvertedResidue(lookupFertiCrop.BuriedOrBurnedResiduesN, lookupUnit.Conversion);
                    residue1.MainProductPExportValue = GetConvertedResidue(lookupFertiCrop.BuriedOrBurnedResiduesP, lookupUnit.Conversion);
                    residue1.MainProductKExportValue = GetConvertedResidue(lookupFertiCrop.BuriedOrBurnedResiduesK, lookupUnit.Conversion);
                    if(residuesUnit != null)
                    {
                        // Straw export values use the residue unit's factor rather than the yield
                        // unit's.
                        residue1.ResiduesNExportValue = GetConvertedResidue(lookupFertiCrop.ExportedStrawsN, residuesUnit.Conversion);
                        residue1.ResiduesPExportValue = GetConvertedResidue(lookupFertiCrop.ExportedStrawsP, residuesUnit.Conversion);
                        residue1.ResiduesKExportValue = GetConvertedResidue(lookupFertiCrop.ExportedStrawsK, residuesUnit.Conversion);
                    }
                }

                var residue2 = crop.CropExport.Residues.Find(item => item.CropResidueId == Lanlavik.PV.Common.List.Crop.CropResidues.Straw.GetNumericValue());
                if (residue2 != null)
                {
                    // Unlike the other fields, a null source here becomes 0 through
                    // GetValueOrDefault instead of staying null.
                    residue2.ResiduesValue = lookupFertiCrop.BuriedOrBurnedResiduesN.GetValueOrDefault() * lookupUnit.Conversion;
                    residue2.MainProductNExportValue = GetConvertedResidue(lookupFertiCrop.BuriedOrBurnedResiduesN, lookupUnit.Conversion);
                    residue2.MainProductPExportValue = GetConvertedResidue(lookupFertiCrop.BuriedOrBurnedResiduesP, lookupUnit.Conversion);
                    residue2.MainProductKExportValue = GetConvertedResidue(lookupFertiCrop.BuriedOrBurnedResiduesK, lookupUnit.Conversion);
                }
            }

            if (crop.CropExport.MeadowExports != null)
            {
                // Destination ids are compared to the enum's data value parsed as an
                // invariant-culture integer; int.Parse throws if that value is not numeric. Each
                // following block maps one destination to its own N/P/K ferti-crop fields.
                var meadowExport5 = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.EnsiledExportedGrass.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExport5 != null)
                {
                    meadowExport5.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.BeribbonedExportN, lookupUnit.Conversion);
                    meadowExport5.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.BeribbonedExportP, lookupUnit.Conversion);
                    meadowExport5.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.BeribbonedExportK, lookupUnit.Conversion);
                }

                var meadowExport4 = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.Ensiled.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExport4 != null)
                {
                    meadowExport4.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.EnsiledExportN, lookupUnit.Conversion);
                    meadowExport4.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.EnsiledExportP, lookupUnit.Conversion);
                    meadowExport4.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.EnsiledExportK, lookupUnit.Conversion);
                }

                var meadowExport13 = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.Ground.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExport13 != null)
                {
                    meadowExport13.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.GrazedAndMownExportN, lookupUnit.Conversion);
                    meadowExport13.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.GrazedAndMownExportP, lookupUnit.Conversion);
                    meadowExport13.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.GrazedAndMownExportK, lookupUnit.Conversion);
                }

                var meadowExport3 = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.Grazed.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExport3 != null)
                {
                    meadowExport3.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.GrazedExportN, lookupUnit.Conversion);
                    meadowExport3.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.GrazedExportP, lookupUnit.Conversion);
                    meadowExport3.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.GrazedExportK, lookupUnit.Conversion);
                }

                var meadowExport1 = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.IntensiveGrazing.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExport1 != null)
                {
                    meadowExport1.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.IntensiveGrazedExportN, lookupUnit.Conversion);
                    meadowExport1.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.IntensiveGrazedExportP, lookupUnit.Conversion);
                    meadowExport1.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.IntensiveGrazedExportK, lookupUnit.Conversion);
                }

                var meadowExport2 = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.MungLate.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExport2 != null)
                {
                    meadowExport2.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.LateMownExportN, lookupUnit.Conversion);
                    meadowExport2.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.LateMownExportP, lookupUnit.Conversion);
                    meadowExport2.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.LateMownExportK, lookupUnit.Conversion);
                }

                var meadowExport = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.MungEarly.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExport != null)
                {
                    meadowExport.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.MownExportN, lookupUnit.Conversion);
                    meadowExport.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.MownExportP, lookupUnit.Conversion);
                    meadowExport.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.MownExportK, lookupUnit.Conversion);
                }

                var meadowExportGreenCut = crop.CropExport.MeadowExports.Find(item => item.CropDestinationId == int.Parse(Lanlavik.PV.Common.List.Crop.CropDestination.GreenCut.GetDataValue(), System.Globalization.CultureInfo.InvariantCulture));
                if (meadowExportGreenCut != null)
                {
                    meadowExportGreenCut.MeadowExportNValue = GetConvertedResidue(lookupFertiCrop.GreenCutExportN, lookupUnit.Conversion);
                    meadowExportGreenCut.MeadowExportPValue = GetConvertedResidue(lookupFertiCrop.GreenCutExportP, lookupUnit.Conversion);
                    meadowExportGreenCut.MeadowExportKValue = GetConvertedResidue(lookupFertiCrop.GreenCutExportK, lookupUnit.Conversion);
                }
            }
        }

        /// <summary>
        /// Keeps null as null and scales any value. Example: 2.5 with conversion 1000 gives 2500.
        /// </summary>
        private static decimal? GetConvertedResidue(decimal? fertiCropExportValue, decimal conversion)
        {
            if(!fertiCropExportValue.HasValue)
            {
                return fertiCropExportValue;
            }

            return fertiCropExportValue.Value * conversion;
        }

        /// <summary>
        /// Only the value 1 marks a reference crop; any other value counts as user data.
        /// </summary>
        protected override bool IsReferentialEntity(Lanlavik.PV.Common.List.Crop.LookupCrop entity)
        {
            return (entity.IsReferential == 1);
        }

        #region Gestion du format state

        /// <summary>
        /// Liste des colonnes de tri validées
        /// </summary>
        private List<SortedColumn> _sortColumns;

        /// <summary>
        /// result starts null and is filled by ApplySortFormatState by ref, along with the
        /// validated sort columns in _sortColumns; any violations are thrown through
        /// ThrowBusinessResult.
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult result = null;
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref result);
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        #endregion
    }

}
