/*
 * Supplies the values of a harvest invoice kind lookup, taken from the caller's Kinds parameter
 * when set, else from the base enum lookup.
 */
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	public class LookupHarvestInvoiceKindParams
	{
		public System.Collections.Generic.List<HarvestInvoiceKind> Kinds {
			get;
			set;
		}
	}
	public class LookupHarvestInvoiceKindModule : EnumLookupModule<LookupHarvestInvoiceKindModule, HarvestInvoiceKind, LookupHarvestInvoiceKindParams>
	{
		protected override System.Collections.Generic.IEnumerable<HarvestInvoiceKind> LoadValues()
		{
			// An empty but non-null list still wins and offers no values.
			if (base.Params.Entity.Kinds != null) {
				return base.Params.Entity.Kinds;
			}
			return base.LoadValues();
		}
	}
}
