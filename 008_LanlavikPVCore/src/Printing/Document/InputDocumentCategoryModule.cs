/*
 * Drives an editing module for document categories, each holding a list of documents ordered by an
 * Order value starting at 1. The constructor attaches handlers for save, refresh, command
 * availability, default values, validation, deletion, code changes and lookup set-up, and these
 * handlers share the module's CurrentItems and entity lists. LoadData fetches every category from
 * the service, preloads their documents into the lookup data provider, then fills the current
 * entities. The grid's save runs deletions, then additions, then modifications, stopping at the
 * first violation. The two order commands swap selected documents with their neighbours, while
 * Save and Validate serve the up/down arrow contract for categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Printing.Document.InputDocumentCategory;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Printing.Document
{
    using Lanlavik.PV.Common.Printing.Document;
    using Lanlavik.PV.Core.UIEntityForm;

    /// <summary>
    /// Edits DocumentCategory entities through DocumentCategoryView rows and takes part in up/down
    /// arrow reordering through IUpAndDownArrowModule.
    /// </summary>
    public class InputDocumentCategoryModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Lanlavik.PV.Common.Printing.Document.DocumentCategory, DocumentCategoryView>, IUpAndDownArrowModule
    {
        /// <summary>
        /// Item save mode with a stable validation scope; every behaviour below is reached through
        /// the event handlers subscribed here.
        /// </summary>
        public InputDocumentCategoryModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            this.Manager.SaveExecuted += Manager_SaveExecuted;
            this.Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            Manager.RefreshExecuted += Manager_RefreshExecuted;

            // The instances reached through DocumentCategoryView, DocumentView and
            // LookupDocumentModule are accessed through the type names, so these subscriptions are
            // made on members shared beyond this module instance.
            DocumentCategoryView.DocumentCategoryViewInstance.SetDefaultValues += DocumentCategoryViewInstance_SetDefaultValues;
            DocumentView.DocumentViewInstance.SetDefaultValues += DocumentViewInstance_SetDefaultValues;
            DocumentView.DocumentViewInstance.Delete += DocumentViewInstance_Delete;
            LookupDocumentModule.LookupEvents[DocumentView.IdProperty].Initialize += LookupEventsManager_Initialize;
            CurrentItemsProperty.SortDescriptionsChanged += CurrentItemsProperty_SortDescriptionsChanged;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            DocumentCategoryView.CodeProperty.Changed += CodeProperty_Changed;
            DocumentCategoryView.DocumentCategoryViewInstance.Validating += DocumentCategoryViewInstance_Validating;
        }

        /// <summary>
        /// Runs the planification harvest year rule on the entity being updated and passes its
        /// result to the view's CheckBusinessResult.
        /// </summary>
        private void DocumentCategoryViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<DocumentCategory, DocumentCategoryView> e)
        {
            e.EntityView.CheckBusinessResult(InputDocumentCategoryRule.CheckPlanificationHarvestYear(e.EntityView.UpdatingEntity));
        }

        private void DocumentViewInstance_Delete(object sender, EntityInstancePropertyBaseEventArgs<Document, DocumentView> e)
        {
            // Renumbers the documents left after a delete so their orders run 1, 2, 3 with no gap,
            // e.g. orders 1, 3, 4 become 1, 2, 3. Documents with a null Order are skipped and keep
            // null.
            int orderHelper = 1;
            foreach (var document in this.CurrentItems.CurrentItem.Documents.Where(i => i.Order.HasValue).OrderBy(i => i.Order))
            {
                if (document.Order != orderHelper)
                {
                    // Only a document still in its original state is put into edit, so a document
                    // already being edited is not sent into edit a second time.
                    if (document.EditState == EditState.Original)
                    {
                        document.BeginEdit();
                    }

                    document.Order = orderHelper;
                }

                orderHelper++;
            }
            // The decrease command compares orders with the document count, which the delete has
            // just changed, so its availability is recomputed.
            DecreaseDocumentOrderCommand.Refresh();
        }

        private void Manager_RefreshExecuted(object sender, ExecutedEventArgs e)
        {
            // Invalidating the cached lookup provider makes documents preloaded by LoadData get
            // fetched again.
            this.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).Invalidate();
        }

        /// <summary>
        /// Initialize the lookup for the documents
        /// </summary>
        private void LookupEventsManager_Initialize(object sender, InitializeLookupModuleEventArgs<LookupDocumentFilter> e)
        {
            // Marks the lookup as opened from a category and hands it the ids of the documents
            // already in the current category plus the current document's id.
            e.Params.IsOpenFromDocumentCategory = true;

            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                if (this.CurrentItems.CurrentItem.Documents != null && this.CurrentItems.CurrentItem.Documents.Count > 0)
                {
                    foreach (var document in this.CurrentItems.CurrentItem.Documents)
                    {
                        // The id list is created only when the category has at least one document,
                        // so for an empty category DocumentIds keeps whatever value it had.
                        if (e.Params.DocumentIds == null)
                        {
                            e.Params.DocumentIds = new List<Guid>();
                        }

                        e.Params.DocumentIds.Add(document.Id);
                    }
                }

                if (this.CurrentItems.CurrentItem.Documents.CurrentItem != null)
                {
                    e.Params.CurrentDocumentId = this.CurrentItems.CurrentItem.Documents.CurrentItem.Id;
                }
            }
        }

        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                // Delete is allowed when any selected category has IsReferential equal to 0, or
                // whatever is selected when the solution's customer kind is PepiniereVignes.
                e.CanExecute = CurrentItems.SelectedItems.FirstOrDefault(item => item.IsReferential == 0) != null || FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.PepiniereVignes;
            }
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<DocumentCategoryView> e)
        {
            // The delete confirmation text is built by DocumentCategoryDeleteManager, with false
            // passed to GetDeleteRequestMessage.
            e.Message = new DocumentCategoryDeleteManager(this).GetDeleteRequestMessage(false);
        }

        private void CurrentItemsProperty_SortDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs<DocumentCategoryView> e)
        {
            // Categories are movable only when the list has exactly one sort description and
            // CurrentItems is sorted on Order, ascending or descending. With any other sort, or
            // none, every category is marked not movable.
            if (e.ListView.SortDescriptions != null && e.ListView.SortDescriptions.Count == 1 &&
                (this.CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("Order", System.ComponentModel.ListSortDirection.Ascending)) ||
                    this.CurrentItems.SortDescriptions.Contains(new System.ComponentModel.SortDescription("Order", System.ComponentModel.ListSortDirection.Descending))))
            {
                foreach (var category in this.CurrentItems)
                {
                    category.Entity.IsMovable = true;
                }
            }
            else
            {
                foreach (var category in this.CurrentItems)
                {
                    category.Entity.IsMovable = false;
                }
            }
        }

        private void DocumentViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Document, DocumentView> e)
        {
            // A new document takes the category's current document count as its Order.
            e.NewEntity.Order = this.CurrentItems.CurrentItem.Documents.Count();
        }

        private void DocumentCategoryViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<DocumentCategory, DocumentCategoryView> e)
        {
            BusinessResult businessResult = new BusinessResult();

            // The rule receives the next free order (highest existing Order plus one, see
            // GetLatestOperationOrder) and the module's default filter.
            new InputDocumentCategoryRule().InitializeDefaultValues(e.NewEntity, GetLatestOperationOrder(), DefaultFilter);

            this.ThrowBusinessResult(businessResult);
        }

        private void CodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentCategory, DocumentCategoryView, string> e)
        {
            // The code is upper-cased with the current culture on every change, e.g. "abc" becomes
            // "ABC".
            e.EntityView.Code = e.CurrentValue.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
        }
        #region Manager operation

        /// <summary>
        /// Deletions run first, then additions, then modifications. Each later step is skipped once
        /// the merged result holds a violation, and e.Success reports the combined outcome.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();

            if (DeletedEntities.Any())
            {
                businessResult.Merge(this.SaveDeleted());
            }

            if (!businessResult.HasViolations() && AddedEntities.Any())
            {
                businessResult.Merge(this.SaveAdded());
            }

            if (!businessResult.HasViolations() && ModifiedEntities.Any())
            {
                businessResult.Merge(this.SaveModified());
            }


            this.CheckBusinessResult(businessResult);
            e.Success = businessResult.IsSuccess;
        }

        private BusinessResult SaveDeleted()
        {
            var businessResult = new BusinessResult();

            if (DeletedEntities.Count > 0)
            {
                // TryDeleteEntities fills businessResult through its out parameter, replacing the
                // empty result created above.
                new DocumentCategoryDeleteManager(this).TryDeleteEntities(out businessResult);
            }
            return businessResult;
        }

        private BusinessResult SaveAdded()
        {
            // All added categories go to the service in one collection. Only when it reports no
            // violation are they marked movable, matching categories that came from LoadData.
            var businessResult = ServiceProviderHelper<IInputDocumentCategoryService>.Instance.AddDocumentCategories(new DocumentCategoryCollection(AddedEntities));
            if (!businessResult.HasViolations())
            {
                foreach (var category in AddedEntities)
                {
                    category.IsMovable = true;
                }
            }
            return businessResult;
        }

        private BusinessResult SaveModified()
        {
            // Every modified category is sent to the service in a single update call.
            return ServiceProviderHelper<IInputDocumentCategoryService>.Instance.UpdateDocumentCategories(new DocumentCategoryCollection(ModifiedEntities));
        }

        #endregion

        /// <summary>
        /// Loads all categories. Each one is marked movable, and one with no planification harvest
        /// year takes the default filter's year. Their documents are then fully loaded into the
        /// lookup provider before the list is shown.
        /// </summary>
        public void LoadData()
        {
            BusinessResult<DocumentCategoryCollection> businessResult = ServiceProviderHelper<IInputDocumentCategoryService>.Instance.LoadDocumentCategories();
            BusinessResult b = new BusinessResult();

            if (businessResult.IsSuccess)
            {
                DocumentCategoryCollection categories = businessResult.Value;

                // A HashSet means a document that appears in several categories is requested only
                // once.
                HashSet<Guid> documentIds = new HashSet<Guid>();
                foreach (var category in categories)
                {
                    category.IsMovable = true;
                    if (category.Documents.Any())
                    {
                        foreach (var doc in category.Documents)
                        {
                            documentIds.Add(doc.Id);
                        }
                    }

                    if (!category.PlanificationHarvestYearId.HasValue)
                    {
                        // Categories without a harvest year get the one from DefaultFilter, so the
                        // harvest year validation rule has a value to check.
                        category.PlanificationHarvestYearId = DefaultFilter.HarvestYearId;
                    }
                }

                if (documentIds.Any())
                {
                    var documentFilter = new LookupDocumentFilter();
                    documentFilter.IdsToLoad = documentIds;
                    documentFilter.LoadingLevel = LoadingLevel.FullLoad;
                    this.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).InitEntities(documentFilter, out b);

                }
                // Violations from preloading the documents are merged into the category result, so
                // a failure there also stops the load below.
                businessResult.Merge(b);
            }

            if (businessResult.HasViolations())
            {
                // On any violation the result is thrown and CurrentEntities is left as it was.
                this.ThrowBusinessResult(businessResult);
                return;
            }

            this.CurrentEntities.LoadFrom(businessResult.Value);
            // After loading, the first category becomes current.
            this.CurrentItems.MoveCurrentToFirst();
        }

        /// <summary>
        /// Persists the two categories whose orders the up/down arrows swapped, in one update call.
        /// The `as` casts yield null for items that are not DocumentCategory.
        /// </summary>
        public void Save(IUpAndDownArrowItem currenItem, IUpAndDownArrowItem switchItem)
        {
            BusinessResult businessResult;
            DocumentCategoryCollection categories = new DocumentCategoryCollection();
            categories.Add(currenItem as DocumentCategory);
            categories.Add(switchItem as DocumentCategory);
            businessResult = ServiceProviderHelper<IInputDocumentCategoryService>.Instance.UpdateDocumentCategories(categories);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        bool IUpAndDownArrowModule.Validate()
        {
            // The current category is validated with the current culture before an arrow move is
            // allowed.
            return this.CurrentItems.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture);
        }

        private int GetLatestOperationOrder()
        {
            // Sorted by Order descending, so the first element holds the highest order.
            var orders = new DocumentCategoryCollection(this.CurrentEntities.OrderByDescending(category => category.Order).ToList());

            // When the only entity has an empty Id, such as a category not yet saved, the next
            // order is 0.
            if (this.CurrentEntities.Count == 1 && this.CurrentEntities[0].Id == Guid.Empty)
            {
                return 0;
            }

            if (orders.Count > 0)
            {
                // The next order is one past the highest, e.g. orders 1, 2, 5 give 6. An empty
                // list gives 0.
                return orders.First().Order + 1;
            }

            return 0;
        }

        /// <summary>
        /// Registers the command that moves documents one position up (to a lower Order), binding
        /// its execute and can-execute handlers.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<DocumentCategory>>.ViewCommandProperty<InputDocumentCategoryModule> IncreaseDocumentOrderCommandProperty = new ViewBase<ListOfEntities<DocumentCategory>>.ViewCommandProperty<InputDocumentCategoryModule>(
            "IncreaseDocumentOrderCommand",
            IncreaseDocumentOrderCommandProperty_Execute,
            IncreaseDocumentOrderCommandProperty_CanExecute);

        /// <summary>
        /// CanExecute is re-evaluated whenever the selection of any document in the current
        /// category changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Documents[AnyItems].IsSelected")]
        public ViewCommand IncreaseDocumentOrderCommand
        {
            get
            {
                return this.GetValue<ViewCommand>(IncreaseDocumentOrderCommandProperty);
            }
        }

        private static void IncreaseDocumentOrderCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputDocumentCategoryModule> e)
        {
            // Enabled only when the current category has more than one document and no selected
            // document already has Order 1. With nothing selected it stays enabled.
            if (e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.Documents.Count() > 1)
            {
                if (e.EntityView.CurrentItems.CurrentItem.Documents.SelectedItems.FirstOrDefault(item => item.Order == 1) != null)
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private static void IncreaseDocumentOrderCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputDocumentCategoryModule> e)
        {
            var documents = e.EntityView.CurrentItems.CurrentItem.Documents;
            // A pending edit on the current document is committed first. If it fails validation,
            // nothing moves.
            if (documents.CurrentItem.IsEditing)
            {
                if (documents.CurrentItem.Validate(System.Threading.Thread.CurrentThread.CurrentUICulture))
                {
                    documents.CurrentItem.EndEdit();
                }
                else
                {
                    return;
                }
            }

            // Selected documents are handled from the lowest order upward, so adjacent selected
            // documents move up together. E.g. A1, B2, C3 with B and C selected: B goes to 1 and A
            // to 2, then C goes to 2 and A to 3, giving B1, C2, A3.
            var selectedItems = e.EntityView.CurrentItems.CurrentItem.Documents.SelectedItems.OrderBy(item => item.Order).ToList();

            // With no selection, the current document alone is moved.
            if (e.EntityView.CurrentItems.CurrentItem.Documents.SelectedItems.Count == 0 && e.EntityView.CurrentItems.CurrentItem.Documents.CurrentItem != null)
            {
                selectedItems = new List<DocumentView> { e.EntityView.CurrentItems.CurrentItem.Documents.CurrentItem };
            }

            foreach (var documentView in selectedItems)
            {
                // A document already at order 1 stops the loop, and any documents after it in the
                // list are not moved.
                if (documentView.Order > 1)
                {
                    documentView.BeginEdit();
                    int? order = documentView.Order = documentView.Order - 1;
                    documentView.EndEdit();

                    // The neighbour that held the new order is pushed down by one to complete the
                    // swap. This happens only when exactly one other document has that order; with
                    // none or several, no neighbour is changed.
                    var differentId = e.EntityView.CurrentItems.CurrentItem.Documents.Where(item => item.Order == order && item.Id != documentView.Id);
                    if (differentId.Count() == 1)
                    {
                        var document = differentId.First();
                        document.BeginEdit();
                        document.Order = document.Order + 1;
                        document.EndEdit();
                    }
                }
                else
                {
                    break;
                }
            }
            // An ascending Order sort is added if missing, and the refresh makes the grid show the
            // new positions.
            var sortDescription = new System.ComponentModel.SortDescription("Order", System.ComponentModel.ListSortDirection.Ascending);
            if (e.EntityView.CurrentItems.CurrentItem.Documents.SortDescriptions.Contains(sortDescription) == false)
            {
                e.EntityView.CurrentItems.CurrentItem.Documents.SortDescriptions.Add(sortDescription);
            }
            e.EntityView.CurrentItems.CurrentItem.Documents.Refresh();
        }

        /// <summary>
        /// Registers the command that moves documents one position down (to a higher Order),
        /// mirroring the increase command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<DocumentCategory>>.ViewCommandProperty<InputDocumentCategoryModule> DecreaseDocumentOrderCommandProperty = new ViewBase<ListOfEntities<DocumentCategory>>.ViewCommandProperty<InputDocumentCategoryModule>(
            "DecreaseDocumentOrderCommand",
            DecreaseDocumentOrderCommandProperty_Execute,
            DecreaseDocumentOrderCommandProperty_CanExecute);

        /// <summary>
        /// Re-evaluated whenever the selection of any document in the current category changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Documents[AnyItems].IsSelected")]
        public ViewCommand DecreaseDocumentOrderCommand
        {
            get
            {
                return this.GetValue<ViewCommand>(DecreaseDocumentOrderCommandProperty);
            }
        }

        private static void DecreaseDocumentOrderCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputDocumentCategoryModule> e)
        {
            // Enabled when the category has more than one document and no selected document sits
            // at the last position. The last position is taken to be the document count, so orders
            // are assumed to run 1 to n.
            if (e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.Documents.Count() > 1)
            {
                if (e.EntityView.CurrentItems.CurrentItem.Documents.SelectedItems.FirstOrDefault(item => item.Order == e.EntityView.CurrentItems.CurrentItem.Documents.Count) != null)
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private static void DecreaseDocumentOrderCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputDocumentCategoryModule> e)
        {
            var documents = e.EntityView.CurrentItems.CurrentItem.Documents;
            // Any pending edit on the current document is validated and committed before moving.
            // An invalid edit cancels the move.
            if (documents.CurrentItem.IsEditing)
            {
                if (documents.CurrentItem.Validate(System.Threading.Thread.CurrentThread.CurrentUICulture))
                {
                    documents.CurrentItem.EndEdit();
                }
                else
                {
                    return;
                }
            }

            // Items are handled from the highest order downward. This lets adjacent selected
            // documents move down together as a block.
            var selectedItems = e.EntityView.CurrentItems.CurrentItem.Documents.SelectedItems.OrderByDescending(item => item.Order).ToList();

            // With no selection, the current document alone is moved.
            if (e.EntityView.CurrentItems.CurrentItem.Documents.SelectedItems.Count == 0 && e.EntityView.CurrentItems.CurrentItem.Documents.CurrentItem != null)
            {
                selectedItems = new List<DocumentView> { e.EntityView.CurrentItems.CurrentItem.Documents.CurrentItem };
            }

            foreach (var documentView in selectedItems)
            {
                // A document already at the count, the last position, stops the loop.
                if (documentView.Order < e.EntityView.CurrentItems.CurrentItem.Documents.Count)
                {
                    documentView.BeginEdit();
                    int? order = documentView.Order = documentView.Order + 1;
                    documentView.EndEdit();

                    // The single other document now sharing the new order moves up by one,
                    // swapping places. With zero or several matches, no neighbour is adjusted.
                    var differentId = e.EntityView.CurrentItems.CurrentItem.Documents.Where(item => item.Order == order && item.Id != documentView.Id);
                    if (differentId.Count() == 1)
                    {
                        var document = differentId.First();
                        document.BeginEdit();
                        document.Order = document.Order - 1;
                        document.EndEdit();
                    }
                }
                else
                {
                    break;
                }
            }

            // Ensures the list is sorted ascending by Order and refreshes it so the moved
            // documents appear in their new places.
            var sortDescription = new System.ComponentModel.SortDescription("Order", System.ComponentModel.ListSortDirection.Ascending);
            if (e.EntityView.CurrentItems.CurrentItem.Documents.SortDescriptions.Contains(sortDescription) == false)
            {
                e.EntityView.CurrentItems.CurrentItem.Documents.SortDescriptions.Add(sortDescription);
            }
            e.EntityView.CurrentItems.CurrentItem.Documents.Refresh();
        }

        /// <summary>
        /// Group printing settings are loaded at station level on every read of this property.
        /// </summary>
        public Lanlavik.Rights.RightType SFTPOkRightType
        {
            get
            {
                BusinessResult businessResult;
                GroupPrintingSettings settings = ServiceProviderHelper<Lanlavik.PV.Core.Settings.ISettingsService>.Instance.LoadGroupPrinting(PVContextLevel.Station, out businessResult);
                // Write is returned only when the settings load succeeded and CommonRule finds the
                // SFTP settings complete; in every other case the right is Deny.
                if (this.CheckBusinessResult(businessResult) && CommonRule.IsSFTPSettingsComplete(settings.SFTPSettings))
                {
                    return RightType.Write;
                }
                return RightType.Deny;
            }
        }

        [DependOn("SFTPOkRightType")]
        public Lanlavik.Rights.RightType SFTPNotOkRightType
        {
            get
            {
                // The inverse of SFTPOkRightType, so exactly one of the two properties grants
                // Write at any time.
                if (this.SFTPOkRightType == Lanlavik.Rights.RightType.Write)
                {
                    return Lanlavik.Rights.RightType.Deny;
                }
                return Lanlavik.Rights.RightType.Write;
            }
        }

        /// <summary>
        /// Gets the right for 306
        /// </summary>
        public static Lanlavik.Rights.RightType PlanificationTabRightType
        {
            get
            {
                // Write only when function "306" grants Write and the current configuration type
                // is Planification. A missing function fails the null-conditional comparison and
                // gives Deny.
                var configurationType = ServiceProvider.Instance.CurrentConfigurationType;
                var function = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("306");

                if (function?.RightType == RightType.Write && configurationType == ConfigurationType.Planification)
                {
                    return Lanlavik.Rights.RightType.Write;
                }
                return Lanlavik.Rights.RightType.Deny;
            }
        }

        /// <summary>
        /// Gets the right for 159
        /// </summary>
        public static Lanlavik.Rights.RightType PlanificationModificationRightType
        {
            get
            {
                // Both function "159" and function "306" must grant Write, and the configuration
                // must be Planification. Otherwise the result is ReadOnly rather than Deny.
                var configurationType = ServiceProvider.Instance.CurrentConfigurationType;
                var function = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("159");
                if (function?.RightType == RightType.Write)
                {
                    var function2 = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("306");
                    if (function2?.RightType == RightType.Write && configurationType == ConfigurationType.Planification)
                    {
                        return Lanlavik.Rights.RightType.Write;
                    }
                }
                return Lanlavik.Rights.RightType.ReadOnly;
            }
        }


        void IUpAndDownArrowModule.Refresh()
        {
            // The arrow contract's refresh forwards to the module's own Refresh.
            this.Refresh();
        }
    }
}
