using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Animal category module for UI
    /// </summary>
    public class LookupAnimalCategoryModule : LookupReferentialModule<LookupAnimalCategoryModule, LookupAnimalCategory, LookupAnimalCategoryView, Guid, LookupAnimalCategoryFilter, LookupAnimalCategoryFilterView>
    {
        // List pour le tri des colonnes de la liste UITable des UIView
        private List<SortedColumn> _sortColumns;

        /// <summary>
        /// LookupAnimalCategoryModule constructor
        /// </summary>
        public LookupAnimalCategoryModule() : base()
        {
            // Subscribed in the constructor so the saved column sort is applied whenever the
            // format state loads.
            Manager.LoadFormatState += Manager_LoadFormatState;
        }

        #region AddAnimalCategoryCommand

        /// <summary>
        /// Add animal category command
        /// </summary>
        public ViewCommand AddAnimalCategoryCommand
        {
            get { return GetValue(AddAnimalCategoryCommandProperty); }
        }

        /// <summary>
        /// Add animal category command property
        /// </summary>
        public static readonly ViewCommandProperty<LookupAnimalCategoryModule> AddAnimalCategoryCommandProperty = new ViewCommandProperty<LookupAnimalCategoryModule>("AddAnimalCategoryCommand", AddAnimalCategoryCommandProperty_Execute);

        /// <summary>
        /// Add animal category command property execute
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Args</param>
        private static void AddAnimalCategoryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupAnimalCategoryModule> e)
        {
            // Notify footer to know if we can add an animal category
            var footerNotifierEventArgs = new AnimalCategoryFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.AddNewButtonEnabled };
            // The footer can veto adding by setting CancelAdd during this notification.
            e.EntityView.InstanceFor<UINotifier<AnimalCategoryFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AnimalCategoryFooterNotifierDescription).Notify(footerNotifierEventArgs);
            if (!footerNotifierEventArgs.CancelAdd)
            {
                var module = new InputAnimalCategoryModule();

                // Add new item
                module.CurrentItems.Add();
                var detailForm = new InputAnimalCategoryDetailControl();
                detailForm.DataContext = module.CurrentItems;

                // Only a Yes result counts; any other result leaves the list untouched.
                if (new UIModalForm(module, detailForm, ApplicationResources.Instance.GetString("Core.List.AnimalCategory.InputAnimalCategoryForm.NewAnimalCategoryTitle")).ShowDialog(false) == DialogResult.Yes)
                {
                    // An empty Id means the item was not saved, so no added notification is sent.
                    if (module.CurrentItems.CurrentItem.Id != Guid.Empty)
                    {
                        // The animal category was added
                        footerNotifierEventArgs.NotifierLevel = FooterNotifierLevel.AnimalCategoryAdded;
                        footerNotifierEventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;
                        // The footer is told the new Id so it can react to the added category.
                        e.EntityView.InstanceFor<UINotifier<AnimalCategoryFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AnimalCategoryFooterNotifierDescription).Notify(footerNotifierEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the authorization for adding an animal category from UI
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            get
            {
                // The footer first reports whether adding is allowed; both that and creation right
                // "116" are required for AddRead.
                var footerNotifierEventArgs = new AnimalCategoryFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.AddNewButtonProperties };
                InstanceFor<UINotifier<AnimalCategoryFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AnimalCategoryFooterNotifierDescription).Notify(footerNotifierEventArgs);
                if (footerNotifierEventArgs.CanExecute && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "116"))
                {
                    return RightType.AddRead;
                }

                return RightType.None;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Convert view into text
        /// </summary>
        /// <param name="view">Lookup animal category view</param>
        /// <returns>Animal category text</returns>
        protected override string ViewToText(LookupAnimalCategoryView view)
        {
            return view.Entity.Name;
        }

        #endregion

        #region LoadEntities

        /// <summary>
        /// Loads animal category entities
        /// </summary>
        /// <returns>Animal category entities</returns>
        protected override IEnumerable<LookupAnimalCategory> LoadEntities()
        {
            // Pending filter edits are committed first so the query carries the current values.
            Params.EndEdit();
            BusinessResult businessResult;
            // The Description cache is shared with the data provider, so reference-to-user changes
            // made in AddUserDataEntity show here.
            var animalCategories = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return animalCategories;
        }

        #endregion

        #region Filter

        /// <summary>
        /// Filter animal categories with specified criteria.
        /// </summary>
        /// <param name="param">Parameters used for filtering</param>
        /// <param name="options">Query options</param>
        /// <param name="autocompletion">Autocompletion output</param>
        /// <returns>Animal category views</returns>
        protected override IEnumerable<LookupAnimalCategoryView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // Same rule as the kinds lookup: an error message only from the minimum filter length
            // upward.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;

            return base.Filter(param, options, out autocompletion);
        }

        #endregion

        #region ClearFilters

        /// <summary>
        /// Clear the filters that can be used to garantee that the module has no filters
        /// </summary>
        public override void ClearFilters()
        {
            // Only the kind mask is reset; other filter values stay as they are.
            Params.AnimalCategoryKinds = AnimalCategoryKinds.None;
        }

        #endregion

        #region KeyToEntity

        /// <summary>
        /// Convert key into entity
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Animal category entity</returns>
        protected override LookupAnimalCategory KeyToEntity(Guid key)
        {
            return InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).GetEntity(key);
        }

        #endregion

        #region AddUserDataEntity

        /// <summary>
        /// Converts referential entity to user animal category
        /// </summary>
        /// <param name="referentialEntity">Referential entity</param>
        /// <param name="businessResult">Output business result</param>
        /// <returns>New user animal category</returns>
        protected override LookupAnimalCategory AddUserDataEntity(LookupAnimalCategory referentialEntity, out BusinessResult businessResult)
        {
            // Create new animal category
            LookupAnimalCategory addedEntity = null;
            var newAnimalCategory = new Common.List.AnimalCategory.AnimalCategory();
            // Defaults come from the reference kind first, so the copied fields below overwrite
            // them.
            AnimalCategoryRule.InitializeDefaultValues(newAnimalCategory, referentialEntity.AnimalCategoryKindId);
            newAnimalCategory.Name = referentialEntity.Name;
            // NationalId keeps the link back to the reference category being copied.
            newAnimalCategory.NationalId = referentialEntity.Id;
            newAnimalCategory.N = referentialEntity.N;
            newAnimalCategory.NManageable = referentialEntity.NManageable;
            newAnimalCategory.P = referentialEntity.P;
            newAnimalCategory.K = referentialEntity.K;

            newAnimalCategory.LivestockUnit = referentialEntity.LivestockUnit;
            newAnimalCategory.LivestockKindId = referentialEntity.LivestockKindId;
            // The copy is always locked, matching the cached entity set up after saving.
            newAnimalCategory.IsLocked = 1;
            newAnimalCategory.IsNManageableUsed = referentialEntity.IsNManageableUsed;
            
            newAnimalCategory.MilkProduction = referentialEntity.MilkProduction;
            newAnimalCategory.TotalConcentrate = referentialEntity.TotalConcentrate;

            businessResult = new BusinessResult();
            // Required fields are checked before the service call; on violations nothing is saved
            // and null is returned.
            new AnimalCategoryRule().CheckRequiredFields(newAnimalCategory, businessResult);
            if (!businessResult.HasViolations())
            {
                BusinessResult saveBusinessResult = null;
                // The service is expected to fill newAnimalCategory.Id, which the cached copy
                // reuses.
                ServiceProviderHelper<IInputAnimalCategoryService>.Instance.AddAnimalCategory(newAnimalCategory, out saveBusinessResult);
                if (!saveBusinessResult.HasViolations())
                {
                    // New user added, copy referential entity and remove referential entity from referential list cache
                    addedEntity = referentialEntity.DeepCopy<LookupAnimalCategory>();
                    addedEntity.Id = newAnimalCategory.Id;
                    addedEntity.IsReferential = 0;

                    addedEntity.IsLocked = 1;
                    
                    InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).RemoveEntity(referentialEntity.Id);
                    InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).AddEntity(addedEntity);
                }
                else
                {
                    // Save errors are merged into the returned result; the cache is left unchanged
                    // and null is returned.
                    businessResult.Merge(saveBusinessResult);
                }
            }

            return addedEntity;
        }

        #endregion

        #region IsReferentialEntity

        /// <summary>
        /// Determines if the specified entity is referential
        /// </summary>
        /// <param name="entity">Entity to test</param>
        /// <returns>true if the entity is referential</returns>
        protected override bool IsReferentialEntity(LookupAnimalCategory entity)
        {
            // Only the value 1 counts as reference data; any other value is user data.
            return entity.IsReferential == 1;
        }

        #endregion

        #region Load format state  events

        /// <summary>
        /// Manager of LoadFormatState event
        /// Action to do when the user click on a column
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            // Initiate the _sortColumns var
            BusinessResult loadFormatStateResult = null;
            // Reads the saved sort from the main format state into _sortColumns.
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref loadFormatStateResult);

            if (loadFormatStateResult.HasViolations())
            {
                ThrowBusinessResult(loadFormatStateResult);
            }
        }

        #endregion
    }
}
