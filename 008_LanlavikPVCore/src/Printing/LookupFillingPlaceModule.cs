using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Dropdown for FillingPlace values. LoadValues keeps the base list of enumeration values
    /// unchanged.
    /// </summary>
    public class LookupFillingPlaceModule : EnumLookupModule<LookupFillingPlaceModule, FillingPlace, LookupParamsEmpty>
    {
        /// <summary>
        /// Méthode permettant de récupérer les valeurs d'une énumération
        /// </summary>
        /// <returns>Liste des valeurs de l'enumération</returns>
        protected override IEnumerable<FillingPlace> LoadValues()
        {
            return base.LoadValues();
        }
    }
}
