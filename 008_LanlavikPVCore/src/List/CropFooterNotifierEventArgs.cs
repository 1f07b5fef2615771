using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Représente EventArgs de la notification de pied de <see cref="CropFooter"/>
    /// </summary>
    public class CropFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        /// <summary>
        /// La donnée envoyée en parametre de la commande utilise par le pied cropFooter.
        /// </summary>
        public object CommandParameter
        {
            // The setter is internal, so only this assembly can attach the command parameter.
            get;
            internal set;
        }
    } 
}
