/*
 * Backs a lookup control for harvest finalities. Keys are resolved to entities, and the list of
 * entities is loaded through LookupHarvestFinalityDataProvider, with each entry shown by its Name.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
	/// <summary>
	/// Module d'intégration permettant la saisie de <see cref="Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality" />.
	/// </summary>
	public sealed class LookupHarvestFinalityModule : Lanlavik.Windows.Lookups.UICustomLookupModule<LookupHarvestFinalityModule, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality, short, Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinalityFilter>
	{
		protected override Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality KeyToEntity(short key)
		{
			return InstanceFor<LookupHarvestFinalityDataProvider>().GetEntity(key);
		}

		protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality> view)
		{
			return view.Entity.Name;
		}

		protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality> LoadEntities()
		{
			var br = new Lanlavik.Data.BusinessResult();
			// The lookup's current filter, Params.Entity, is sent to the provider. The out result
			// replaces the BusinessResult created above and is passed to CheckBusinessResult
			// before the list is returned.
			System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupHarvestFinality> result = InstanceFor<LookupHarvestFinalityDataProvider>().GetEntities(Params.Entity, out br);
			CheckBusinessResult(br);
			return result;
		}
	}
}
