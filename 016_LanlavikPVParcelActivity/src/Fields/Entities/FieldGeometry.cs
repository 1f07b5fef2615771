namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.ParcelActivity.Fields.Entities;
using System;
using System.Collections.Generic;

/// <summary>
///  Classe reencapsulant les concepts de FieldPlotGeometry et PlotInfo en lecture
///  Permet de recuperer les informations de la parcelle
/// </summary>
public class FieldGeometry
{
    /// <summary>
    /// L'identifiant de la parcelle
    /// </summary>
    public Guid PlotId { get; set; }

    /// <summary>
    /// Coordonnées de la parcelle, GeoJson
    /// </summary>
    public GeometryBase Centroid { get; set; }

    /// <summary>
    /// Polygone de la parcelle, GeoJson
    /// </summary>
    public GeometryBase Polygon { get; set; }

    /// <summary>
    /// Surface de la parcelle, ha
    /// </summary>
    public double MapSurface { get; set; }

    /// <summary>
    /// Entité métier permettant d’enregistrer les géométries de zone
    /// exclues des épandages, tel que bords de cours d'eau
    /// </summary>
    public List<NonSpreadableAreaFieldGeometry> NonSpreadableAreaGeometries { get; set; }
}
