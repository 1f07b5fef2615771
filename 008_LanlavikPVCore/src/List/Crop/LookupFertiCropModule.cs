/*
 * Lookup module for LookupFertiCrop entries keyed by Guid. It loads, resolves and names them
 * through the static Description of LookupFertiCropDataProvider.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// See help on class <see cref="Lanlavik.PV.Core.List.Crop.LookupFertiCropModule"/>
    /// </summary>
    public class LookupFertiCropModule : UICustomLookupModule<LookupFertiCropModule, LookupFertiCrop, Guid, LookupFertiCropFilter>
    {
        #region Public Event Handlers

        protected override IEnumerable<LookupFertiCrop> LoadEntities()
        {
            Data.BusinessResult businessResult;
            // The lookup's current filter goes to the provider, which can answer from its session
            // query cache. Violations are thrown rather than returned.
            IEnumerable<LookupFertiCrop> fertiCrops = InstanceFor<LookupFertiCropDataProvider>(LookupFertiCropDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            if (businessResult.HasViolations()) { this.ThrowBusinessResult(businessResult); }
            return fertiCrops;
        }

        protected override LookupFertiCrop KeyToEntity(Guid key)
        {
            // Maps a Guid key to its entity through the same provider.
            return InstanceFor<LookupFertiCropDataProvider>(LookupFertiCropDataProvider.Description).GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupFertiCrop> view)
        {
            // Name is the text shown for each entry, and it is the same field the provider's
            // GetEntityByQuery matches on.
            return view.Entity.Name;
        }

        #endregion Public Event Handlers
    }
}
