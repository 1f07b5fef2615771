/*
 * Backs a lookup control for treatment origins. Key lookups and the filtered list both go through
 * LookupTreatmentOriginDataProvider, and each origin is displayed as its Name.
 */
namespace Lanlavik.PV.Core.Action.Cuaderno
{
	/// <summary>
	/// Module d'intégration permettant la saisie de <see cref="Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin" />.
	/// </summary>
	public sealed class LookupTreatmentOriginModule : Lanlavik.Windows.Lookups.UICustomLookupModule<LookupTreatmentOriginModule, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin, short, Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOriginFilter>
	{
		protected override Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin KeyToEntity(short key)
		{
			return InstanceFor<LookupTreatmentOriginDataProvider>().GetEntity(key);
		}

		protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin> view)
		{
			return view.Entity.Name;
		}

		protected override System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin> LoadEntities()
		{
			var br = new Lanlavik.Data.BusinessResult();
			// The provider is queried with the lookup's Params.Entity filter. The out
			// BusinessResult replaces the earlier instance and goes to CheckBusinessResult before
			// the entities are returned.
			System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.Action.Cuaderno.LookupTreatmentOrigin> result = InstanceFor<LookupTreatmentOriginDataProvider>().GetEntities(Params.Entity, out br);
			CheckBusinessResult(br);
			return result;
		}
	}
}
