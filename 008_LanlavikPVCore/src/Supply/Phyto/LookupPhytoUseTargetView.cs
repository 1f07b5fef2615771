using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Row view that exposes display styling taken from the entity's origin and visibility.
    /// </summary>
    public class LookupPhytoUseTargetView : EntityViewBase<LookupPhytoUseTarget>
    {
        /// <summary>
        /// Couleur d'affichage fonction de l'origine de la cible (réferentiel ou non) et de sa visibilité
        /// </summary>
        public string ReferentialForeground
        {
            get
            {
                return PVLookupHelper.GetForeground(Entity.IsReferential, Entity.IsVisible);
            }
        }
        /// <summary>
        /// Affichage des cibles utilisateurs en gras.
        /// </summary>
        public string ReferentialFontStyle
        {
            get
            {
                return PVLookupHelper.GetReferentialFontStyle(Entity.IsReferential);
            }
        }

    }
}
