using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lanlavik.PV.Core.Mileos
{
	/// <summary>
	/// Lookup organisme producteur Mileos.
	/// </summary>
	public class LookupMileosOrganismModule : LookupValueModule<LookupMileosOrganismModule, string, LookupMileosOrganismFilter>
	{
		/// <summary>
		/// Charge les données
		/// </summary>
		/// <returns>Noms des organismes correspondant au résultat de la recherche.</returns>
		protected override IEnumerable<string> LoadData()
		{
			// The provider returns the business result and the value together instead of using an
			// out parameter.
			Data.BusinessResult<IEnumerable<LookupMileosOrganism>> Result = base.InstanceFor<LookupMileosOrganismDataProvider>().GetEntities(Params.Entity);
			
			// When the check fails, an empty array is returned so the lookup shows no values
			// instead of failing.
			if (CheckBusinessResult(Result))
			{
				// Only the organism names are kept, so the lookup's values are plain strings.
				return GetValuesOf<LookupMileosOrganism>(Result.Value,
					organism => organism.Name);
			} 
			else
			{
				return new string[] { };
			}
			
		}

		/// <summary>
		/// Evènement de chargement de la fenêtre.
		/// </summary>
		protected override void OnShowing(CancelEventArgs e)
		{

			// The window is always allowed to open, whatever the filter holds.
			e.Cancel = false;

		}
	}
}
