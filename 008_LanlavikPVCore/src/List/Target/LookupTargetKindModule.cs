using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Target
{
	/// <summary>
	/// Adapter de la liste de types de cible.
	/// </summary>
	public class LookupTargetKindModule : UICustomLookupModule<LookupTargetKindModule, LookupTargetKind, int>
	{
        #region Implémentation abstraite

        /// <summary>
        /// Convertit une clé en sa valeur associée.
        /// </summary>
        protected override LookupTargetKind KeyToEntity(Int32 key)
        {
			// Key lookup goes through the shared provider instance for the engine-client scope
			// instead of a new load.
			return InstanceFor<LookupTargetKindDataProvider>(LookupTargetKindDataProvider.ContextDescription).GetEntity(key);
		}

		/// <summary>
		/// Obtient la liste des entités à utiliser pour le composant de saisie assistée.
		/// </summary>
		protected override IEnumerable<LookupTargetKind> LoadEntities()
        {
			BusinessResult businessResult;
			// An empty filter is passed because the provider loads all kinds regardless of
			// criteria.
			IEnumerable<LookupTargetKind> results = InstanceFor<LookupTargetKindDataProvider>(LookupTargetKindDataProvider.ContextDescription).GetEntities(new LookupTargetKindFilter(), out businessResult);
			// Violations are raised to the caller instead of showing an empty or partial list.
			if (businessResult.HasViolations())
            {
				ThrowBusinessResult(businessResult);
			}

			return results;
		}

        /// <summary>
        /// Obtient la valeur à afficher dans la zone de texte du champ louche.
        /// </summary>
        protected override String ViewToText(EntityViewBase<LookupTargetKind> view)
        {
			// The entity's Name is shown in the text box.
			return view.Entity.Name;
		}

        /// <summary>
        /// Méthode permettant de filtrer les entités à retourner en fonction des paramètres.
        /// </summary>
        protected override IEnumerable<EntityViewBase<LookupTargetKind>> Filter(QueryFilterParams param, QueryFilterOptions options, out String autocompletion)
        {
			// Error messages are shown only once at least three characters are typed, so short
			// partial input does not flag an error.
			options.WithErrorMessage = param.Criteria.ToString().Length >= 3;

			return base.Filter(param, options, out autocompletion);
		}
		#endregion
	}

}
