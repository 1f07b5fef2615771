/*
 * Backs a lookup control for phenological stages. A key is turned into its entity through
 * LookupPhenologicalStageDataProvider, which also supplies the filtered list, and each stage is
 * displayed by its Name.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
	/// <summary>
	/// Module d'intégration permettant la saisie de <see cref="Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage" />.
	/// </summary>
	public sealed class LookupPhenologicalStageModule : Lanlavik.Windows.Lookups.UICustomLookupModule<LookupPhenologicalStageModule, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage, short, Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStageFilter>
	{
		protected override Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage KeyToEntity(short key)
		{
			return InstanceFor<LookupPhenologicalStageDataProvider>().GetEntity(key);
		}

		protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage> view)
		{
			return view.Entity.Name;
		}

		protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage> LoadEntities()
		{
			var br = new Lanlavik.Data.BusinessResult();
			// Params.Entity acts as the filter for the provider. The out BusinessResult overwrites
			// the one created above, and CheckBusinessResult receives it before the result is
			// returned.
			System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupPhenologicalStage> result = InstanceFor<LookupPhenologicalStageDataProvider>().GetEntities(Params.Entity, out br);
			CheckBusinessResult(br);
			return result;
		}
	}
}
