using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Naming
{
    /// <summary>
    /// Définit la vue pour un élément de la recherche de dénomination
    /// </summary>
    public class LookupNamingView : EntityViewBase<LookupNaming>
    {
        /// <summary>
        /// Obtient le style de la police pour l'affichage du référentiel
        /// </summary>
        public string ReferentialFontStyle
        {
            get
            {
                // Style and colour both come from the same helper, so lookup rows match the name
                // column of the entry screen.
                return PVLookupHelper.GetReferentialFontStyle(Entity.IsReferential);

            }
        }

        /// <summary>
        /// Obtient la couleur pour l'affichage du référentiel
        /// </summary>
        public string ReferentialForeground
        {
            get 
            {
                // IsVisible takes part here, so a hidden reference entry is coloured differently
                // from a visible one.
                return PVLookupHelper.GetForeground(Entity.IsReferential, Entity.IsVisible);
            }
        }
    }
}
