using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.Config
{
	/// <summary>
	/// Provider d'entités LookupSheet (sheets de type fermes/parcelles/sous-parcelles)
	/// </summary>
	public interface ILookupSheetProvider: IReadOnlyDictionary<Guid, LookupSheet>
	{
		/// <summary>
		/// Charger les entités LookupSheet donc l'Id est contenue dans le IEnumerable ids.
		/// </summary>
		/// <param name="ids">Enumérable d'Ids de LookupSheet à charger</param>
		/// <param name="br">BusinessResult du service d'accès xml aux données</param>
		void Load(IEnumerable<Guid> ids, out BusinessResult br);
	}
}
