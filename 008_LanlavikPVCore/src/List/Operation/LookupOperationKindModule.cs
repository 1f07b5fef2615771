namespace Lanlavik.PV.Core.List.Operation
{
    using Data;
    using PV.Common.List.Operation;
    using Windows.Lookups;

    /// <summary>
    /// Pour en faire une lookup table
    /// </summary>
	public class LookupOperationKindModule : UILookupModuleOnePass<LookupOperationKindModule,
		LookupOperationKind, int, LookupOperationKindFilter>
	{
		/// <summary>
		/// Constructeur de la classe
		/// </summary>
		public LookupOperationKindModule()
			: base(LookupOperationKindCacheDescription)
		{
		}

		/// <summary>
		/// la cache Description
		/// </summary>
		public static readonly CacheDescription<int, LookupOperationKind> LookupOperationKindCacheDescription =
			new CacheDescription<int, LookupOperationKind>(ComponentModel.ObjectScope.ApplicationScope);

		/// <summary>
		/// charger les types d'opérations
		/// </summary>
		/// <returns></returns>
		protected override System.Collections.Generic.IEnumerable<LookupOperationKind> LoadEntities()
		{
			BusinessResult businessResult;
			// The service reports failures through businessResult rather than by throwing, so
			// violations are turned into an exception here before the collection is used.
			var collection = List.ILoadListServiceHelper.Instance.LoadOperationKinds(Params.Entity, out businessResult);
			if (businessResult.HasViolations())
			{
				ThrowBusinessResult(businessResult);
			}
			return collection;
		}

		/// <summary>
		/// la convertion d'une vue en string
		/// </summary>
		/// <param name="view"></param>
		/// <returns></returns>
		protected override string ViewToText(Windows.Data.EntityViewBase<LookupOperationKind> view)
		{
			// Display text is the kind's name alone, so kinds with equal names look the same in
			// the list.
			return view.Entity.Name;
		}

	}
}
