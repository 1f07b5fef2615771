/*
 * Supplies lookup third kinds through a provider registered per context. LoadEntities ignores its
 * filter and loading kind and returns whatever ILoadThirdService.LoadThirdKinds gives.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third
{
	public class LookupThirdKindDataProvider : DataProviderBase<int, LookupThirdKind, LookupThirdKindFilter>
	{
		/// <summary>
		/// The new modifier hides any inherited ContextDescription, so resolving this type through
		/// it uses Context scope.
		/// </summary>
		public new static readonly BusinessDataProviderDescription<LookupThirdKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupThirdKindDataProvider>(ObjectScope.Context);

		protected override IEnumerable<LookupThirdKind> LoadEntities(LookupThirdKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
		{
			// The service's business result is passed straight out, not merged or checked here.
			return ServiceProviderHelper<ILoadThirdService>.Instance.LoadThirdKinds(out businessResult);
		}
	}
}
