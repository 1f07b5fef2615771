using Lanlavik.Windows;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Classe utilisée pour retourner un résultat de recherche d'association de parcelle.
    /// </summary>
    public class AssociableCadastralPlot
    {
        /// <summary>
        /// Libellé de la localité.
        /// </summary>	
        public string Locality { get; set; }

        /// <summary>
        /// Surface de la parcelle.
        /// </summary>	
        public decimal Surface { get; set; }

        /// <summary>
        /// Format de la surface de la parcelle.
        /// </summary>	
        public string SurfaceFormat { get; set; }

        /// <summary>
        /// Clé de la parcelle.
        /// </summary>		
        public EntityKey Key { get; set; }

        /// <summary>
        /// Libellé de la parcelle associable.
        /// </summary>		
        public string AssociateLabel { get; set; }
    }
}
