using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Provides data for lookup to user interface
    /// </summary>
    public class LookupActionStatusModule : UICustomLookupModule<LookupActionStatusModule, LookupActionStatus, int, LookupActionStatusFilter>
    {
        #region Protected (override) Methods

        /// <summary>
        /// Loads  a <see cref="IEnumerable{T}"/> of <see cref="LookupActionStatus"/>
        /// </summary>
        /// <returns>The collection</returns>
        protected override IEnumerable<LookupActionStatus> LoadEntities()
        {
            BusinessResult br;
            // The provider has context scope, so modules in one context share its cache.
            var entities = InstanceFor<LookupActionStatusDataProvider>(LookupActionStatusDataProvider.ContextDescription).GetEntities(Params.Entity, out br);
            // Any violation aborts the load with an exception instead of showing a partial list.
            if (br.HasViolations())
            {
                ThrowBusinessResult(br);
            }
            return entities;
        }

        /// <summary>
        /// Transform input data to text
        /// </summary>
        /// <param name="view">Input value</param>
        /// <returns>Result text</returns>
        protected override string ViewToText(EntityViewBase<LookupActionStatus> view)
        {
            // Shows the ResourceId, not the Name, so the displayed text comes from the resource
            // key.
            return view.Entity.ResourceId;
        }

        /// <summary>
        /// Transforms the specified key to a <see cref="LookupActionStatus"/>
        /// </summary>
        /// <param name="key">Value to transform</param>
        /// <returns>Result item</returns>
        protected override LookupActionStatus KeyToEntity(int key)
        {
            // Returns null for id zero or an unknown id, so the control gets no entity for that
            // key.
            return InstanceFor<LookupActionStatusDataProvider>(LookupActionStatusDataProvider.ContextDescription).GetEntity(key);
        }

        #endregion Protected (override) Methods
    }
}
