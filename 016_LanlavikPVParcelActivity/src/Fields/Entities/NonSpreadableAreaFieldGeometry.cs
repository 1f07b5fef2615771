using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.ParcelActivity.Fields.Entities
{
    /// <summary>
    /// Représentation métier d'une zone d'exclusion d'épandage tel que les bords de cour d'eau envahissant la réelle parcelle.
    /// </summary>
    public class NonSpreadableAreaFieldGeometry
    {
        /// <summary>
        /// Identifiant de la parcelle concernée.
        /// </summary>
        public Guid PlotId { get; set; }

        /// <summary>
        /// Nom donné à la zone d'exlusion .
        /// </summary>
        public string NonSpreadableAreaName { get; set; }

        /// <summary>
        /// Identifiant de la zone d'exclusion.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Représentation de la zone d'exlusion spatiale sous forme de géométrie
        /// </summary>
        public GeometryBase Polygon { get; set; }
    }
}
