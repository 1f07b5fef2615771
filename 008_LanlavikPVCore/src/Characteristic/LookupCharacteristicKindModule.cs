using System.Collections.Generic;
using Lanlavik.Windows.Lookups;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Core.Characteristic
{
    public class LookupCharacteristicKindModuleParams
    {
        public Concept Concept { get; set; }
    }

    /// <summary>
    /// Classe pour l'aide à la saisie de type de critère
    /// </summary>
    public class LookupCharacteristicKindModule : EnumLookupModule<LookupCharacteristicKindModule, CharacteristicKind, LookupCharacteristicKindModuleParams>
	{
		/// <summary>
		/// Charger les valeurs à proposer
		/// </summary>
		/// <returns>Les valeurs à proposer</returns>
		protected override IEnumerable<CharacteristicKind> LoadValues()
		{
			// Starts from every enum value offered by the base lookup, then narrows by concept.
			var values = base.LoadValues();

			//Certains types de critères ne sont pas disponibles pour les critères des factures
			if (Params.Entity.Concept == Concept.InvoiceDocument)
			{
				// The filter is lazy, so it is evaluated only when the caller enumerates the
				// values.
				values = values.Where(t => t != CharacteristicKind.YesNo && t != CharacteristicKind.Date);
			}
			return values;
		}
		
	}
}
