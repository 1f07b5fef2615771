using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Filtre pour la requete sur les parametres d'etiquette 
    /// </summary>
    public class LabelSettingsFilter
    {
        /// <summary>
        /// MapSheetSettingsIds à filtrer
        /// </summary>
        public List<Guid> MapSheetSettingsIds { get; set; }

        /// <summary>
        /// ThemeIds à filtrer
        /// </summary>
        public List<Guid> ThemeIds { get; set; }

        /// <summary>
        /// MapCategorySheetIds à filtrer
        /// </summary>
        public IList<Guid> MapCategorySheetIds { get; set; }

        /// <summary>
        /// ThirdIds à filtrer
        /// </summary>
        public IList<Guid> ThirdIds { get; set; }

        /// <summary>
        /// Sélectionner les entités dont le ThirdId est NULL
        /// Si VRAI, l'attribut ThirdIds est ignoré
        /// </summary>
        public bool ThirdNull { get; set; }
    }
}
