using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Deletes the entities of a list module (its selected views, else its current one) or given views: asks the
    /// confirmation message (one entity is named, two to five are listed, more are counted, from the resources under
    /// DeleteMessagesPath), has the service delete them by key (DeleteEntities), then updates the views left
    /// (UpdateEntityView: by default the view leaves the module's list).
    /// </summary>
    public abstract class EntityDeleteManager<TEntity, TEntityView, TKey> where TEntity : class
    {
        private readonly UIListModule<TEntity, TEntityView> _module;

        protected EntityDeleteManager(UIListModule<TEntity, TEntityView> module)
        {
            _module = module;
            List<TEntityView> views = module.CurrentItems == null ? new List<TEntityView>() : module.CurrentItems.Where(v => (object)v is ViewBase<TEntity> view && view.IsSelected).ToList();
            if (views.Count == 0 && module.CurrentItem != null)
                views.Add(module.CurrentItem);
            _deletedItems = views;
        }

        protected EntityDeleteManager(IList<TEntityView> views)
        {
            _deletedItems = views == null ? new List<TEntityView>() : views.ToList();
        }

        /// <summary>The views whose entities are deleted (the delete managers' messages count and name them).</summary>
        protected readonly IList<TEntityView> _deletedItems;

        /// <summary>The views whose entities are deleted.</summary>
        public IList<TEntityView> DeletedViews => _deletedItems;

        /// <summary>The resource path of the delete messages (e.g. "Core.Wanaka").</summary>
        public string DeleteMessagesPath { get; set; }

        /// <summary>The name of the kind of entity deleted, for the messages that need it.</summary>
        public string Entity { get; set; }

        /// <summary>Names gathered by the deletion (e.g. of entities that could not be deleted).</summary>
        public List<string> NameList { get; } = new List<string>();

        /// <summary>Entities related to the deleted ones, named in the messages.</summary>
        public List<string> RelatedEntitiesList { get; } = new List<string>();

        /// <summary>True while TryDeleteEntities runs.</summary>
        public bool IsDeleting { get; private set; }

        /// <summary>Set by a manager's deletion to cancel it (the user declined, the service refused): the entities'
        /// views stay as they are.</summary>
        protected bool CancelDelete { get; set; }

        protected UIListModule<TEntity, TEntityView> Module => _module;

        /// <summary>The name of a view's entity in the messages.</summary>
        protected abstract string GetName(TEntityView view);

        /// <summary>Deletes the entities of these keys.</summary>
        protected virtual void DeleteEntities(List<TKey> ids, out BusinessResult businessResult)
        {
            throw new NotSupportedException(GetType().FullName + " deletes through DeleteEntities(List<TKey>).");
        }

        /// <summary>Deletes the entities of these keys; returns the violations.</summary>
        protected virtual BusinessResult DeleteEntities(List<TKey> ids)
        {
            DeleteEntities(ids, out BusinessResult businessResult);
            return businessResult ?? new BusinessResult();
        }

        /// <summary>Updates a view once its entity is deleted: by default it leaves the module's list.</summary>
        protected virtual void UpdateEntityView(TEntityView view)
        {
            _module?.CurrentItems?.Remove(view);
        }

        /// <summary>The keys of the deleted views' entities (their property marked [Key], else Id).</summary>
        protected List<TKey> GetEntityIds()
        {
            return GetEntityIds(DeletedViews);
        }

        private static List<TKey> GetEntityIds(IEnumerable<TEntityView> views)
        {
            PropertyInfo key = typeof(TEntity).GetProperties().FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null)
                               ?? typeof(TEntity).GetProperty("Id");
            return views.Select(v => (TKey)key.GetValue(((ViewBase<TEntity>)(object)v).Entity)).ToList();
        }

        /// <summary>The views whose entities may be deleted, among those asked (by default all of them).</summary>
        protected virtual List<TEntityView> FilterItemsToDelete(List<TEntityView> deletedItems)
        {
            return deletedItems;
        }

        public string GetDeleteRequestMessage()
        {
            return GetDeleteRequestMessage(false);
        }

        /// <summary>The views the confirmation names, among those asked (by default all of them).</summary>
        protected virtual List<TEntityView> FilterItemsToDeleteRequestMessage(List<TEntityView> deletedItems)
        {
            return deletedItems;
        }

        /// <summary>Takes the view of that entity out of those to delete (it stays in the list).</summary>
        protected void RemoveEntityFromDeletedEntities(TEntity entity)
        {
            TEntityView view = DeletedViews.FirstOrDefault(v => (object)v is ViewBase<TEntity> item && ReferenceEquals(item.Entity, entity));
            if (view != null)
                DeletedViews.Remove(view);
        }

        /// <summary>The confirmation asked before the deletion (naming the views <see cref="FilterItemsToDeleteRequestMessage"/>
        /// keeps).</summary>
        public virtual string GetDeleteRequestMessage(bool withReadOnlyItems)
        {
            List<TEntityView> views = FilterItemsToDeleteRequestMessage(DeletedViews.ToList());
            if (views.Count == 1)
                return ApplicationResources.Instance.GetString(DeleteMessagesPath + ".Message.ConfirmDeleteOneEntity", GetName(views[0]));
            if (views.Count <= 5)
            {
                string names = "\n - " + string.Join("\n - ", views.Select(GetName)) + "\n";
                return ApplicationResources.Instance.GetString(DeleteMessagesPath + ".Message.ConfirmDeleteSmallList", names);
            }
            return ApplicationResources.Instance.GetString(DeleteMessagesPath + ".Message.ConfirmDeleteLargeList", views.Count);
        }

        /// <summary>Deletes the entities as <see cref="TryDeleteEntities(out BusinessResult)"/> does and gives the service's
        /// answer (a module merges it into its save's result).</summary>
        public BusinessResult TryDeleteEntities()
        {
            TryDeleteEntities(out BusinessResult businessResult);
            return businessResult;
        }

        /// <summary>Deletes the entities; when the service accepts, updates their views. True when they were deleted.</summary>
        public bool TryDeleteEntities(out BusinessResult businessResult)
        {
            IsDeleting = true;
            CancelDelete = false;
            try
            {
                List<TEntityView> views = FilterItemsToDelete(DeletedViews.ToList());
                businessResult = DeleteEntities(GetEntityIds(views));
                if (!businessResult.IsSuccess || CancelDelete)
                    return false;
                BusinessViolationCollection undeletable = GetUndeletableEntityViolations(businessResult);
                foreach (TEntityView view in views)
                {
                    object entity = ((ViewBase<TEntity>)(object)view).Entity;
                    if (!undeletable.Any(violation => IsViolationOf(violation, entity)))
                        UpdateEntityView(view);
                }
                return true;
            }
            finally
            {
                IsDeleting = false;
            }
        }

        /// <summary>The violations by which the service kept entities (by default the using errors it set on them): the views
        /// of those entities stay as they are after the deletion.</summary>
        protected virtual BusinessViolationCollection GetUndeletableEntityViolations(BusinessResult businessResult)
        {
            return new BusinessViolationCollection(businessResult.EntitiesRef.SelectMany(entityRef => entityRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError)));
        }

        /// <summary>Whether the violation is about that entity: the entity holds the key values the violation carries.</summary>
        private static bool IsViolationOf(BusinessViolation violation, object entity)
        {
            return violation.EntityRefKey.Count > 0
                   && violation.EntityRefKey.All(key => Equals(typeof(TEntity).GetProperty(key.Key)?.GetValue(entity), key.Value));
        }

        protected T InstanceFor<T>(ObjectDescription<T> description) where T : class => _module.InstanceFor(description);
    }
}
