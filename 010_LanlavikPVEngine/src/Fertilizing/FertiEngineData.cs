using System;

namespace Lanlavik.PV.Engine.Fertilizing;

/// <summary>
/// Class portant les données de calcul et de résultat de la fumure ( Organique et Minérale)
/// </summary>
public class FertiEngineData
{
   /// <summary>
   /// Identifiant de la Parcelle
   /// </summary>
   public Guid FertiPlotId { get; set; }

   /// <summary>
   /// Identifiant de la culture
   /// </summary>
   public Guid? CropId { get; set; }

   /// <summary>
   /// Identifiant de la ville
   /// </summary>
   public Guid? CityId { get; set; }

   /// <summary>
   /// Unlike CityId and CropId this is not nullable, so it defaults to Guid.Empty when not set.
   /// </summary>
   public Guid PlotId { get; set; }
   /// <summary>
   /// Propriété pour les Entrées du moteur de fumure
   /// </summary>
   public FertiEngineDataIn FertiEngineDataIn { get; set; } = new();

   /// <summary>
   /// Propriété pour les Sorties du moteur de fumure
   /// </summary>
   public FertiEngineDataOut FertiEngineDataOut { get; set; } = new();
}

/// <summary>
/// Collection de FertiEngineData
/// </summary>
public class FertiEngineDataCollection : System.Collections.Generic.List<FertiEngineData>
{
   public FertiEngineDataCollection()
   {
   }

   public FertiEngineDataCollection(int capacity) : base(capacity)
   {
   }

   /// <summary>
   /// Copies the given sequence; later changes to the source do not affect this list.
   /// </summary>
   public FertiEngineDataCollection(System.Collections.Generic.IEnumerable<FertiEngineData> fertiEngineDatas) : base(fertiEngineDatas)
   {
   }
}
