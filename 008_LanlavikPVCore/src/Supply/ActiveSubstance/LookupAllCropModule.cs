/*
 * A crop lookup whose entries are national (referential) crops and user crops. Picking a national
 * crop makes AddUserDataEntity create a matching user crop through the input crop service and put
 * it in the lookup data provider in place of the national entry. Reading CanAddOverrideRightType
 * checks that the footer column is visible and that the creation right is granted, and keeps the
 * outcome in _eventArgs. AddCropCommand acts only when that last check left _eventArgs.CanExecute
 * true. It opens a modal form for a new crop and sends the new id through the same shared
 * _eventArgs. The sort columns are filled from the saved format state whenever the manager loads
 * it.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <include file='ActiveSubstance/LookupAllCropModule.xml' path='doc/class[@name="LookupAllCropModule"]/*'/>
    public class LookupAllCropModule : LookupReferentialModule<LookupAllCropModule, LookupAllCrop, LookupAllCropView, Guid?, LookupAllCropFilter>
    {
        #region Public Properties

        /// <summary>
        /// Gets the ViewCommand which opens a new form to add a crop-witch can be assigned to the current activeSubstance.
        /// </summary>
        public ViewCommand AddCropCommand
        {
            get { return GetValue(AddCropCommandProperty); }
        }

        #endregion Public Properties

        #region Description Properties

        /// <summary>
        /// Defines the ViewCommandProperty for the "<see cref="LookupAllCropModule.AddCropCommand"/>" view command.
        /// </summary>
        public static readonly ViewCommandProperty<LookupAllCropModule> AddCropCommandProperty =
            new ViewCommandProperty<LookupAllCropModule>("AddCropCommand", AddCropCommandProperty_Execute);

        #endregion Description Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupAllCropModule"/> class.
        /// </summary>
        public LookupAllCropModule()
        {
            // The subscription is made once per instance, so _sortColumns is refreshed on every
            // format state load.
            Manager.LoadFormatState += Manager_LoadFormatState;
        }

        #endregion Public Constructors

        #region Public Properties
        /// <summary>
        /// Gets the rightType to add a crop to te parent activeSubstance of the current one.
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            get
            {
                // Stays None when the footer notifier turns visibility off; then _eventArgs is
                // cleared too.
                RightType addCropOverrideRightType = RightType.None;

                // check visibility of the column on the view.
                CropFooterNotifierEventArgs eventArgs = new CropFooterNotifierEventArgs();
                // The visibility level asks the footer notifier whether the column is shown;
                // receivers can set CanExecute to false.
                eventArgs.NotifierLevel = FooterNotifierLevel.VisibilityNotifier;
                eventArgs.CanExecute = true;
                InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notify(eventArgs);
                // Resetting first means that a true result from an earlier read cannot let
                // AddCropCommand run once the column is hidden.
                this._eventArgs.CanExecute = false;

                if (eventArgs.CanExecute)
                {
                    // The stored flag is what AddCropCommandProperty_Execute later checks, so the
                    // command's availability depends on this getter having been read.
                    this._eventArgs.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91");
                    if (this._eventArgs.CanExecute)
                    {
                        addCropOverrideRightType = RightType.Created;
                    }
                    else
                    {
                        addCropOverrideRightType = RightType.None;
                    }
                } 

                return addCropOverrideRightType;
            }
        }
        #endregion Public Properties

        #region Event Handling Methods
        /// <summary>
        /// Copies the sort part of the main format state into _sortColumns; any violation is raised
        /// instead of being ignored.
        /// </summary>
        void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        #endregion Event Handling Methods
        #region Private Static Methods

        /// <summary>
        /// The handler is static because it is registered with the command property, and it reaches
        /// the module instance through e.EntityView.
        /// </summary>
        static void AddCropCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupAllCropModule> e)
        {
            if (e.EntityView._eventArgs.CanExecute)
            {
                //open new form
                InputCropDetailControl cropDetailControl = new InputCropDetailControl();
                InputCropModule module = new InputCropModule();
                // A blank item is added before binding, so the detail control edits that new item.
                module.CurrentItems.Add();
                cropDetailControl.DataContext = module.CurrentItems;
                UIModalForm form = new UIModalForm(module, cropDetailControl,
                                                   ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.InputCropForm.NewCropTitle"));
                form.MaxHeight = 350;
                // Cancelling or closing the form any other way leaves the lookup and notifier
                // untouched.
                if (form.ShowDialog(false) == DialogResult.Ok)
                {
                    if (module.CurrentItems.CurrentItem != null)
                    {
                        Guid? idFromNewForm = module.CurrentItems.CurrentItem.Id;
                        // Only a non-empty Guid reaches the notifier.
                        if (idFromNewForm.HasValue && idFromNewForm.Value != Guid.Empty)
                        {
                            // The shared _eventArgs is reused, switching its level from visibility
                            // to add, so the receiver gets the id of the crop just created.
                            e.EntityView._eventArgs.NotifierLevel = FooterNotifierLevel.AddCropNotifier;
                            e.EntityView._eventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id.Value;
                            e.EntityView.InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notify(e.EntityView._eventArgs);
                        }
                    }
                }
            }
        }
        #endregion Private Static Methods

        #region Protected Methods

        /// <include file='ActiveSubstance/LookupAllCropModule.xml' path='doc/method[@name="AddUserDataEntity"]/*'/>
        protected override LookupAllCrop AddUserDataEntity(LookupAllCrop referentialEntity, out BusinessResult businessResult)
        {
            // Returns null with no violations when the referential entity has no Id; otherwise the
            // violations from loading, validation or the service are returned through
            // businessResult.
            businessResult = new BusinessResult();
            LookupAllCrop newEntity = null;

            if (referentialEntity.Id.HasValue)
            {
                HashSet<Guid> keys = new HashSet<Guid>();
                keys.Add(referentialEntity.Id.Value);
                
                var cropFilter = new LookupCropFilter()
                                 {
                                     LoadingLevel = LoadingLevel.None,
                                     DataKinds = DataKinds.NationalCrops,
                                     IdsToLoad = keys,
                                     CropInfoLevels = LookupCropInfoLevels.BotanicalSpecies
                                 };

                // The returned entities are discarded, and this out result replaces the
                // BusinessResult created above. The call's purpose is to load the national crop
                // into the provider before GetEntity reads it.
                this.InstanceFor<LookupCropDataProvider>().GetEntities(cropFilter, out businessResult);

                var lookCrop = this.InstanceFor<LookupCropDataProvider>().GetEntity(referentialEntity.Id.Value);

                // Create new user crop
                Crop crop = new Crop();
                // Defaults are set first so that the fields copied from the national crop below
                // overwrite them.
                CropRule.InitializeCropDefaultValues(crop);
                crop.CropDescription.BotanicalSpecies.Id = lookCrop.BotanicalSpeciesId;
                crop.CropDescription.BotanicalSpecies.Name = lookCrop.BotanicalSpeciesName;
                crop.CropDescription.BotanicalSpecies.UnitId = lookCrop.BotanicalSpeciesUnitId;
                crop.CropDescription.ImageId = lookCrop.ImageId;
                crop.CropDescription.IsPerennial = lookCrop.IsPerennial;
                crop.CropDescription.IsVisible = 1;
                crop.CropDescription.Name = lookCrop.Name;
                // NationalId keeps the link from the new user crop back to the referential crop it
                // was made from.
                crop.CropDescription.NationalId = referentialEntity.Id.Value;
                crop.CropDescription.YieldUnitId = lookCrop.YieldUnitId;

                // Adding aspect
                Aspect aspect = referentialEntity.AspectId.HasValue ? InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).AspectFromId(referentialEntity.AspectId.Value, true) : null;
                // The aspect found by id is copied and the copy is added to the context, so the
                // user crop does not share the existing aspect object.
                if (aspect != null)
                {
                    // forcing a new aspect in context
                    Aspect newAspect = new Aspect(aspect);
                    InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).Add(newAspect);
                    crop.CropDescription.Aspect = newAspect;
                }

                // Validation
                new CropRule().CheckRequiredCropFields(crop, FunctionManager.Instance.GetFunction("13"), businessResult); ;

                // The service is called only when every required field has passed; otherwise the
                // validation violations are returned with a null entity.
                if (!businessResult.HasViolations())
                {
                    BusinessResult<Guid?> newCropIdResult = ServiceProviderHelper<IInputCropService>.Instance.AddCrop(crop, CropInfoLevels.None);
                    if (!newCropIdResult.HasViolations())
                    {
                        newEntity = new LookupAllCrop();
                        // The new entry takes its id from crop.Id, not from the id held in
                        // newCropIdResult.
                        newEntity.Id = new Guid?(crop.Id.Value);
                        // IsReferential = 0 makes IsReferentialEntity return false for this entry,
                        // so it is treated as a user crop.
                        newEntity.IsReferential = 0;
                        newEntity.Name = crop.CropDescription.Name;
                        newEntity.IsAllCrop = 0;
                        newEntity.IsVisible = 1;
                        // Remove current national entity and replace it by the new one.
                        InstanceFor<LookupAllCropDataProvider>().RemoveEntity(referentialEntity.Id);
                        // The national entry is removed before this call, so the lookup shows the
                        // user crop in its place.
                        InstanceFor<LookupAllCropDataProvider>().AddEntity(newEntity);
                    }
                    else
                    {
                        // Service violations are merged into the out result, and newEntity stays
                        // null.
                        businessResult.Merge(newCropIdResult);
                    }
                }
            }
            
            return newEntity;
        }
        #endregion
        #region Protected Methods

        /// <inheritdocs />
        protected override bool IsReferentialEntity(LookupAllCrop entity)
        {
            // Only the value 1 counts as referential; 0 or any other value marks a user entry.
            return entity.IsReferential == 1;
        }

        #endregion Protected Methods

        #region Protected Methods

        /// <inheritdocs />
        protected override IEnumerable<LookupAllCrop> LoadEntities()
        {
            BusinessResult businessResult;

            // Params.Entity is the LookupAllCropFilter passed to the provider, and any violation
            // is thrown rather than returning partial data.
            IEnumerable<LookupAllCrop> entities = InstanceFor<LookupAllCropDataProvider>(LookupAllCropDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
            return entities;
        }
        
        /// <inheritdocs />
        protected override string ViewToText(LookupAllCropView view)
        {
            // The displayed text is just the entity name.
            return view.Entity.Name;
        }

        /// <inheritdocs />
        protected override LookupAllCrop KeyToEntity(Guid? key)
        {
            // The key is passed on unchanged, including null.
            return InstanceFor<LookupAllCropDataProvider>(LookupAllCropDataProvider.Description).GetEntity(key);
        }
        #endregion Protected Methods

        #region Private Fields

        /// <summary>
        /// Filled only by Manager_LoadFormatState; it stays null until a format state is loaded.
        /// </summary>
        private List<Data.FormatState.SortedColumn> _sortColumns;
        /// <summary>
        /// Shared by the right-type getter, which sets CanExecute, and the add command, which reads
        /// it and then sets the level and id before notifying.
        /// </summary>
        private CropFooterNotifierEventArgs _eventArgs = new CropFooterNotifierEventArgs();

        #endregion Private Fields
    }
}
