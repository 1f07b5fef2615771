/*
 * Prepares a Characteristic as a fresh Numeric entry. It assigns a new Id, clears the texts, makes
 * the entry visible, and sets IsVisibleInMaster according to Concept. It then delegates to
 * CharacteristicKindChangeSetter, which applies the Numeric defaults.
 */
using System.Collections.Generic;
using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;



namespace Lanlavik.PV.Core.Characteristic
{
  #pragma warning disable 1591
  /// <summary>
  /// Initialisation des objets métier Characteristic.
  /// </summary>
  public sealed class CharacteristicInitializer
  {
    /// <summary>
    /// Characteristic à initialiser.
    /// </summary>
    public Lanlavik.PV.Common.Characteristic.Characteristic Characteristic { get; set; }
    /// <summary>
    /// Copied onto the characteristic, and also decides master visibility.
    /// </summary>
    public Concept Concept { get; set; }
    /// <summary>
    /// Effectue l'initialisation d'un objet Characteristic.
    /// </summary>
    public void Execute()
    {
      if (this.Characteristic == null)
      {
        throw new InvalidOperationException("Characteristic should be set !");
      }
      
      this.Characteristic.Id = Guid.NewGuid();
      this.Characteristic.Name =  null;
      this.Characteristic.Tooltip =  null;
      this.Characteristic.Kind = CharacteristicKind.Numeric;
      this.Characteristic.IsVisible = true;
      // Only the Plot concept is shown in the master by default.
      if (Concept == Concept.Plot)
      {
        this.Characteristic.IsVisibleInMaster = true;
      }
      else
      {
        this.Characteristic.IsVisibleInMaster = false;
      }
      this.Characteristic.UnitName =  null;
      this.Characteristic.IsSystem = false;
      this.Characteristic.BotanicalSpecies = new List<BotaSpe>();   
      this.Characteristic.Concept = Concept;
      // FromKind is left at its default value. For Numeric the setter clears MaxLength and the
      // bounds, empties ItemLists, and sets IntegerNumber to 2 and DecimalNumber to 1.
      var characteristicKindChangeSetter = new CharacteristicKindChangeSetter();
      characteristicKindChangeSetter.Characteristic = this.Characteristic;
      characteristicKindChangeSetter.ToKind = CharacteristicKind.Numeric;
      characteristicKindChangeSetter.Execute();     
    }
  }
  #pragma warning restore 1591
}
