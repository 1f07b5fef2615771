/*
 * Supplies protection kinds, keyed by integer. LoadEntities passes the filter to the parcels load
 * service and wraps its answer in a BusinessResult. The static Description, built with local
 * scope, is what callers such as LookupProtectionKindModule pass to obtain this provider.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
namespace Lanlavik.PV.Core.Parcels.Plot
{

	/// <summary>
	/// Fournit les types de protection
	/// </summary>
	public class LookupProtectionKindDataProvider : DataProviderBase<System.Int32, LookupProtectionKind, LookupProtectionKindFilter>
	{

		/// <inheritdoc/>
		protected override BusinessResult<System.Collections.Generic.IEnumerable<LookupProtectionKind>> LoadEntities(LookupProtectionKindFilter parameters, LoadingKind loadingKind)
		{
			// The filter is checked for null before any service call is made.
			ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

			var result = new BusinessResult<System.Collections.Generic.IEnumerable<LookupProtectionKind>>();
			var resultLoading = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadProtectionKinds(parameters);
			// Merge carries over the service outcome, and Value is assigned on its own so the
			// loaded list travels with it.
			result.Merge(resultLoading);
			result.Value = resultLoading.Value;

			return result;
		}

		/// <summary>
		/// Description du DataProvider
		/// </summary>
		public static readonly BusinessDataProviderDescription<LookupProtectionKindDataProvider> Description = new BusinessDataProviderDescription<LookupProtectionKindDataProvider>(Lanlavik.ComponentModel.ObjectScope.Local);

	}

}
