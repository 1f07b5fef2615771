using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.IntraPlot
{
    /// <summary>
    /// Définit une zone intrasol
    /// </summary>
    public class IntraPlotZone
    {
        /// <summary>
        /// Geometrie de la zone , projetée à recalculer
        /// </summary>
        public Lanlavik.IC.Core.Geometries.GeometryBase Geometry { get; set; }

        /// <summary>
        /// Valeur dans l'ordre l'ordre des variables définit au DI
        /// </summary>
        public List<double> Values { get; set; }

        /// <summary>
        /// Copie la zone
        /// </summary>
        public IntraPlotZone Clone()
        {
            // Geometry and values are copied, so editing the copy's value list leaves this zone
            // unchanged. A null Geometry or Values makes this throw.
            return new IntraPlotZone()
            {
                Geometry = Geometry.Clone(),
                Values = Values.ToList(),
            };
        }
    }

    /// <summary>
    /// Intra sol: Définit les zones d'un sol avec les données par zones
    /// </summary>
    public class IntraPlot
    {
        /// <summary>
        /// Zone spécifiques au sol
        /// </summary>
        public List<IntraPlotZone> Zones { get; set; }

        /// <summary>
        /// Libellé des variables (résolus marketing)
        /// </summary>
        public List<string> VariableCodes { get; set; }

        /// <summary>
        /// Copie l'intra sol
        /// </summary>
        public IntraPlot Clone()
        {
            // Each zone is cloned, so edits to a copied zone or its values leave the source
            // intact. The zone values are read in variable order, so VariableCodes is copied in
            // the same order to keep each value matched with its code. A null Zones or
            // VariableCodes makes this throw.
            return new IntraPlot()
            {
                Zones = Zones.Select(item => item.Clone()).ToList(),
                VariableCodes = VariableCodes.ToList(),
            };
        }
    }

    /// <summary>
    /// Intra sol calculé sur un sol
    /// </summary>
    public class IntraPlotOnPlot
    {
        /// <summary>
        /// Sol non calculé/intrasol
        /// </summary>
        public IntraPlot Intra { get; set; }

        /// <summary>
        /// Geométrie du sol
        /// </summary>
        public Lanlavik.IC.Core.Geometries.GeometryBase PlotGeometry { get; set; }

        /// <summary>
        /// Surface du sol
        /// </summary>
        public double AreaOnPlot { get; set; }

        /// <summary>
        /// Moyenne pondéré par rapport à la surface de chaque zone dans le sol
        /// </summary>
        public List<double> WeightedAverages { get; set; }

        /// <summary>
        /// Resultat pour les étiquettes
        /// </summary>
        public string TextSummary { get; set; }
    }
}
