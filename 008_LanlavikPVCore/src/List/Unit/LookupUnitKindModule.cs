/*
 * Lookup window module for unit kinds. Both the list and single-key lookups go through the
 * LookupUnitKindDataProvider obtained with its ApplicationDescription. The list load passes the
 * module's Params.Entity as the filter. Each kind is shown as text by its Name alone.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Module de la window de recherche d'un type d'unité.
    /// </summary>
    public class LookupUnitKindModule : UICustomLookupModule<LookupUnitKindModule, LookupUnitKind, UnitKinds, LookupUnitKindFilter>
    {
        #region Constructeurs & Destructeurs

        /// <summary>
        /// Constructeur.
        /// </summary>
        public LookupUnitKindModule()
        {
        }

        #endregion

        #region Méthodes

        protected override IEnumerable<LookupUnitKind> LoadEntities()
        {
            BusinessResult businessResult;
            IEnumerable<LookupUnitKind> result =
                InstanceFor<LookupUnitKindDataProvider>(LookupUnitKindDataProvider.ApplicationDescription).GetEntities(Params.Entity, out businessResult);

            // A load result that carries violations is handed to ThrowBusinessResult. It is not
            // ignored, so problems are not passed over silently with a possibly partial list.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return result;
        }

        protected override string ViewToText(EntityViewBase<LookupUnitKind> view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Uses the same provider description as LoadEntities, so key lookups and list loads go
        /// through the same data provider.
        /// </summary>
        protected override LookupUnitKind KeyToEntity(UnitKinds key)
        {
            return InstanceFor<LookupUnitKindDataProvider>(LookupUnitKindDataProvider.ApplicationDescription).GetEntity(key);
        }

        #endregion
    }
}
