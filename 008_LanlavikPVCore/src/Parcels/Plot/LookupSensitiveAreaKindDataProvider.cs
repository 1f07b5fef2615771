/*
 * Supplies sensitive area entries, keyed by integer. LoadEntities passes a
 * LookupSensitiveAreaKindFilter to the parcels load service's LoadSensitiveAreaKinds and returns
 * its outcome and values in a new BusinessResult. The static Description, built with local scope,
 * is the handle callers pass to obtain this provider.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
namespace Lanlavik.PV.Core.Parcels.Plot
{

	/// <summary>
	/// Fournit les sensibilités environnementales
	/// </summary>
	public class LookupSensitiveAreaKindDataProvider : DataProviderBase<System.Int32, LookupSensitiveArea, LookupSensitiveAreaKindFilter>
	{

		/// <inheritdoc/>
		protected override BusinessResult<System.Collections.Generic.IEnumerable<LookupSensitiveArea>> LoadEntities(LookupSensitiveAreaKindFilter parameters, LoadingKind loadingKind)
		{
			// The filter is checked for null before any service call is made.
			ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

			var result = new BusinessResult<System.Collections.Generic.IEnumerable<LookupSensitiveArea>>();
			var resultLoading = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadSensitiveAreaKinds(parameters);
			// Merge carries over the service outcome, and Value is set on its own so the loaded
			// entries travel with it.
			result.Merge(resultLoading);
			result.Value = resultLoading.Value;

			return result;
		}

		/// <summary>
		/// Description du DataProvider
		/// </summary>
		public static readonly BusinessDataProviderDescription<LookupSensitiveAreaKindDataProvider> Description = new BusinessDataProviderDescription<LookupSensitiveAreaKindDataProvider>(Lanlavik.ComponentModel.ObjectScope.Local);

	}

}
