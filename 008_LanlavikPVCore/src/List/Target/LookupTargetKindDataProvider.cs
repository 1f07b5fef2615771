using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Target
{
	/// <summary>
	/// Provider de la liste de types de cible.
	/// </summary>
	public class LookupTargetKindDataProvider : DataProviderBase<int, LookupTargetKind, LookupTargetKindFilter>
	{
		#region Propriétés

		/// <summary>
		/// Description du contexte du provider.
		/// </summary>
		public static readonly BusinessDataProviderDescription<LookupTargetKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupTargetKindDataProvider>(ObjectScope.EngineClient);
		#endregion

		#region Implémentation abstraite

		/// <summary>
		/// Charge les types de cible.
		/// </summary>
		protected override IEnumerable<LookupTargetKind> LoadEntities(LookupTargetKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
			// Filter and loading kind are ignored: the service always returns every target kind.
			return ServiceProviderHelper<ILoadListService>.Instance.LoadTargetKinds(out businessResult);
		}

		#endregion
	}
}
