using System.Collections.Generic;
using System;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Core.Characteristic
{
  #pragma warning disable 1591
  /// <summary>
  /// Mise à jour des propriétés pour les changements de type sur des variables caractéristiques.
  /// </summary>
  public sealed class CharacteristicKindChangeSetter
  {
    /// <summary>
    /// Characteristic concernée.
    /// </summary>
    public Lanlavik.PV.Common.Characteristic.Characteristic Characteristic { get; set; }

    /// <summary>
    /// Defaults applied when switching kind: text length 10, numeric 2 integer digits and 1 decimal
    /// digit.
    /// </summary>
    public static readonly short DefaultMaxLength = 10;
    public static readonly short DefaultIntegerNumber = 2;
    public static readonly short DefaultDecimalNumber = 1;

    /// <summary>
    /// Type initial (avant changement), facultatif.
    /// </summary>
    public CharacteristicKind FromKind { get; set; }

    /// <summary>
    /// Type final (après changement).
    /// </summary>
    public CharacteristicKind ToKind { get; set; }

    /// <summary>
    /// Met à jour les propriétés concernées par le changement de type sur une variable caractéristique.
    /// </summary>
    public void Execute()
    {
      if (this.Characteristic == null)
      {
        throw new InvalidOperationException("Characteristic should be set !");
      }

      this.Characteristic.Kind = this.ToKind;

      switch (this.ToKind)
      {
        case CharacteristicKind.AlphaNumeric:

          // Moving between AlphaNumeric and List keeps the user's MaxLength since both are text;
          // from any other kind the default length is applied.
          if (this.FromKind != CharacteristicKind.List)
          {
            Characteristic.MaxLength = (short)DefaultMaxLength;
          }
          // AlphaNumeric clears ItemLists like every other branch; the consistency
          // check rejects a non-empty list on that kind.
          Characteristic.ItemLists = new List<ItemListVariable>();
          Characteristic.DecimalNumber = null;
          Characteristic.IntegerNumber = null;
          Characteristic.UnitName = null;
          Characteristic.MinValue = null;
          Characteristic.MaxValue = null;

          break;

        case CharacteristicKind.List:

          if (this.FromKind != CharacteristicKind.AlphaNumeric)
          {
            Characteristic.MaxLength = (short)DefaultMaxLength;
          }
          Characteristic.DecimalNumber = null;
          Characteristic.IntegerNumber = null;
          Characteristic.UnitName = null;
          // Existing items are always discarded, even from List to List or AlphaNumeric to List.
          Characteristic.ItemLists = new List<ItemListVariable>();
          Characteristic.MinValue = null;
          Characteristic.MaxValue = null;
          
          break;
          
        // Numeric resets digit counts to defaults even when already Numeric, and keeps UnitName,
        // the only branch that does.
        case CharacteristicKind.Numeric:
          Characteristic.MaxLength = null;
          Characteristic.DecimalNumber = (short) DefaultDecimalNumber;
          Characteristic.IntegerNumber = (short)DefaultIntegerNumber;
          Characteristic.ItemLists = new List<ItemListVariable>();
          Characteristic.MinValue = null;
          Characteristic.MaxValue = null;

          break;

        // Kinds without stored settings clear every kind-dependent field.
        case CharacteristicKind.Undefined:
        case CharacteristicKind.NonBinary:
        case CharacteristicKind.ItemApplication:

          Characteristic.MaxLength = null;
          Characteristic.DecimalNumber = null;
          Characteristic.IntegerNumber = null;
          Characteristic.UnitName = null;
          Characteristic.ItemLists = new List<ItemListVariable>();
          Characteristic.MinValue = null;
          Characteristic.MaxValue = null;

          break;

        // A new kind value throws here until a branch is added for it.
        default:
          throw new InvalidOperationException("Value for ToKind is not managed !");
      }
    }
  }
  #pragma warning restore 1591
}
