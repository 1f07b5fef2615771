using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data.Query;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <summary>
    /// Lookup over supply batch numbers keyed by Guid, filtered by the supply and farm group held
    /// in the filter entity; unknown codes typed by the user become new batch numbers.
    /// </summary>
    public class LookupSupplyBatchNumberModule : UICustomLookupModule<LookupSupplyBatchNumberModule, LookupSupplyBatchNumber, EntityViewBase<LookupSupplyBatchNumber>, Guid, LookupSupplyBatchNumberFilter, EntityViewBase<LookupSupplyBatchNumberFilter>>
    {
        #region private attributes
        /// <summary>
        /// Set by UnknownValueToNewEntity and read by SaveNewEntity, so the two must run in that
        /// order for the same entity.
        /// </summary>
        private bool _needSave = true;
        #endregion

        #region protected method [Override Member Method]
        /// <summary>
        /// Call the data provider to load entities searching with the filter parameters.
        /// </summary>
        /// <returns>Returns all entities.</returns>
        protected override IEnumerable<LookupSupplyBatchNumber> LoadEntities()
        {
            BusinessResult results;
            var entities = this.InstanceFor<LookupSupplyBatchNumberDataProvider>().GetEntities(this.Params.Entity, out results);
            // Violations from the provider are raised instead of returning a partial list.
            if (results.HasViolations())
                this.ThrowBusinessResult(results);

            return entities;
        }

        /// <summary>
        /// Override member method to search the entity with its key.
        /// </summary>
        /// <param name="key">Key of the entity search.</param>
        /// <returns>The entity.</returns>
        protected override LookupSupplyBatchNumber KeyToEntity(Guid key)
        {
            var r = this.InstanceFor<LookupSupplyBatchNumberDataProvider>().GetEntity(key);
            return r;
        }

        /// <summary>
        /// This method is called to obtain the value displayed in the control.
        /// </summary>
        /// <param name="view">Current view</param>
        /// <returns>The value displayed in the control.</returns>
        protected override string ViewToText(EntityViewBase<LookupSupplyBatchNumber> view)
        {
            return view.Entity.Code;
        }

        /// <summary> 
        /// Filter method used when the user makes a filter by entering text.
        /// </summary>
        /// <param name="param">Filter params.</param>
        /// <param name="options">Filter options.</param>
        /// <param name="autocompletion">Text forced to autocompletion if autocompletion is enable..</param>
        /// <returns>List of entities views corresponding to the filter.</returns>
        protected override IEnumerable<EntityViewBase<LookupSupplyBatchNumber>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // Suppresses the error message when typed text matches nothing, so the unknown-value
            // path can create the entity instead.
            options.WithErrorMessage = false;
            return base.Filter(param, options, out autocompletion);
        }
        /// <summary>
        /// If the filter does not find the text entered by user then this function is called.
        /// </summary>
        /// <param name="text">Text entered by the user.</param>
        /// <returns>The existing or new entity, or null if the text is empty.</returns>
        protected override LookupSupplyBatchNumber UnknownValueToNewEntity(string text)
        {
            LookupSupplyBatchNumber newEntity = null;

            // Cleared first so an empty text or an existing match is never saved again.
            _needSave = false;
            if (!string.IsNullOrEmpty(text))
            {
                // Codes match case-insensitively and only within the current supply and farm
                // group, so "ab1" finds "AB1" for the same supply but not for another farm group.
                newEntity = this.InstanceFor<LookupSupplyBatchNumberDataProvider>().GetEntities().FirstOrDefault(item => (item.Code.Equals(text, StringComparison.OrdinalIgnoreCase) && item.SupplyId.Equals(this.Params.Entity.SupplyId) && item.FarmGroupId.Equals(this.Params.Entity.FarmGroupId)));
                if (newEntity == null)
                {
                    // The new entity takes its supply and farm group from the filter, so it shows
                    // up in the same lookup after saving.
                    newEntity = new LookupSupplyBatchNumber() { Id = Guid.NewGuid(), Code = text, SupplyId = Params.Entity.SupplyId, FarmGroupId = Params.Entity.FarmGroupId };
                    _needSave = true;
                }
            }

            return newEntity;
        }

        /// <summary>
        /// Override member method to save the entity.
        /// </summary>
        /// <param name="newEntity">Entity to save.</param>
        protected override void SaveNewEntity(LookupSupplyBatchNumber newEntity)
        {
            BusinessResult results = new BusinessResult();

            // Only an entity built by UnknownValueToNewEntity is sent to the service; an existing
            // match skips the add but still reaches ThrowBusinessResult.
            if (_needSave)
            {
                // add workflow
                results.Merge(ServiceProviderHelper<IInputSupplyBatchNumberService>.Instance.Add(newEntity));

                // update the provider cache
                if (!results.HasViolations())
                {
                    // The provider cache is updated only after the service accepted the add, so a
                    // rejected batch number never appears in the list.
                    this.InstanceFor<LookupSupplyBatchNumberDataProvider>().AddEntity(newEntity);

                    // To clear local cache
                    this.InstanceFor<LookupSupplyBatchNumberDataProvider>().Invalidate();

                    // To clear cache on the server
                    this.InstanceFor<LookupSupplyBatchNumberDataProvider>().InvalidateAllQueries();
                }
            }
            // Runs even when nothing was saved; an empty result is passed through the same call.
            this.ThrowBusinessResult(results);
        }

        #endregion

        #region protected method [Virtual]
        /// <summary>
        /// Method that needs to be called when the selection is confirmed. The entity view can be modified before to make the binding with the Entity property.
        /// </summary>
        protected override void OnCommiting()
        {
            // With zero or one key there is nothing to dedupe or sort.
            if (Entity.SelectedKeys != null && Entity.SelectedKeys.Count > 1)
            {
                // Removes duplicate keys before the list is rebuilt; the set itself keeps no
                // order.
                HashSet<Guid> orderredSet = new HashSet<Guid>();
                foreach (Guid k in Entity.SelectedKeys)
                {
                    orderredSet.Add(k);
                }

                Entity.SelectedKeys.Clear();
            
                // Each key is looked up through KeyToEntity to sort by code, so a selection of
                // three keys costs three provider lookups.
                foreach (Guid k in orderredSet.ToList().OrderBy(item=> KeyToEntity(item).Code))
                {
                    Entity.SelectedKeys.Add(k);
                }
            }

            base.OnCommiting();
        }

        #endregion
    }
}
