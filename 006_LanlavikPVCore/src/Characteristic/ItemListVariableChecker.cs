using ClrBusinessErrorKindsPV = Lanlavik.Data.BusinessErrorKindsPV;
using System.Collections.Generic;
using System;
using System.Linq;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Core.Characteristic
{
  #pragma warning disable 1591
  /// <summary>
  /// Règles de validation des objets ItemListVariable.
  /// </summary>
  public sealed class ItemListVariableChecker
  {
    private const string ItemListVariableNameIsNullOrWhiteSpace = "ItemListVariableNameIsNullOrWhiteSpace";
    private const string ItemListVariableNameIsNotUnique = "ItemListVariableNameIsNotUnique";
    /// <summary>
    /// Constants are keys into the message dictionary; each must be registered in the constructor.
    /// </summary>
    private const string ItemListVariableNameIsTooLong = "ItemListVariableNameIsTooLong";

    private Lanlavik.Data.BusinessResult _br;
    /// <summary>
    /// Résultat métier. Ne devrait pas être lu comme propriété (pour une meilleure encapsulation).
    /// </summary>
    public Lanlavik.Data.BusinessResult BR
    {
      // Lazily created; CharacteristicChecker assigns its own result so errors accumulate in one
      // place.
      get
      {
        if ((object) _br == null)
        {
          _br = new Lanlavik.Data.BusinessResult();
        }

        return _br;
      }
      set
      {
        _br = value;
      }
    }

    /// <summary>
    /// Dictionnaire contenant le couple propriété-message.
    /// </summary>
    private readonly Dictionary<string,string> _propertyMessageDic = new Dictionary<string,string>();

    public ItemListVariableChecker()
    {
      _propertyMessageDic[ItemListVariableNameIsNullOrWhiteSpace] = "Core.Characteristic.Message.ItemListVariableNameIsNullOrWhiteSpaceErrorMessage";
      _propertyMessageDic[ItemListVariableNameIsNotUnique] = "Core.Characteristic.Message.ItemListVariableNameIsNotUniqueErrorMessage";
      _propertyMessageDic[ItemListVariableNameIsTooLong] = "Core.Characteristic.Message.ItemListVariableNameIsTooLongErrorMessage";
    }

    /// <summary>
    /// Check the specified item list.
    /// </summary>
    /// <param name="itemList">The item list.</param>
    /// <param name="maxLength">The max length.</param>
    /// <param name="itemLists">The item lists.</param>
    /// <exception cref="System.ArgumentNullException">itemList</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">maxLength</exception>
    public void Check(ItemListVariable itemList, int maxLength, IEnumerable<ItemListVariable> itemLists)
    {
      if (itemList == null)
      {
        throw new ArgumentNullException("itemList", "itemList should be set !");
      }

      if (maxLength <= 0)
      {
        throw new ArgumentOutOfRangeException("maxLength", "maxLength should be greater than 0 !");
      }

      // Name is required first because the length check reads Name.Length and would throw on a
      // null name.
      CheckRequiredFields(itemList);

      // A failure already present in a shared result also stops here, so later items in a loop
      // skip their length and uniqueness checks.
      if (BR.IsSuccess == false)
      {
        return;
      }

      CheckNameLength(itemList, maxLength);
      // Both run even when the name is too long, so one item can report two errors.
      CheckUnicity(itemList, itemLists);
    }

    /// <summary>
    /// Valide les champs obligatoires des objets métier ItemListVariable.
    /// </summary>
    /// <param name="itemList">The item list.</param>
    /// <exception cref="System.ArgumentNullException">itemList</exception>
    public void CheckRequiredFields(ItemListVariable itemList)
    {
      if (itemList == null)
      {
        throw new ArgumentNullException("itemList", "itemList should be set !");
      }

      if (String.IsNullOrWhiteSpace(itemList.Name))
      {
        this.BR.AddError<string>(() => itemList.Name, ClrBusinessErrorKindsPV.FieldRef.Consistency, _propertyMessageDic[ItemListVariableNameIsNullOrWhiteSpace]);
      }
    }

    /// <summary>
    /// Valide l'unicité des libellés d'objets métier ItemListVariable.
    /// </summary>
    /// <param name="itemList">The item list.</param>
    /// <param name="existingItemLists">The existing item lists.</param>
    /// <exception cref="System.ArgumentNullException">
    /// itemList
    /// or
    /// existingItemLists
    /// </exception>
    public void CheckUnicity(ItemListVariable itemList, IEnumerable<ItemListVariable> existingItemLists)
    {
      if (itemList == null)
      {
        throw new ArgumentNullException("itemList", "itemList should be set !");
      }

      if (existingItemLists == null)
      {
        throw new ArgumentNullException("existingItemLists", "existingItemLists should be set !");
      }

      // Comparison is ordinal and case-sensitive, so "Red" and "red" are both accepted. The item
      // itself is excluded by Id, so it can be in the list it is checked against; two items
      // sharing an Id are never reported as duplicates.
      if (existingItemLists.FirstOrDefault(item => (item.Name == itemList.Name) && (item.Id != itemList.Id)) != null)
      {
        this.BR.AddError<string>(() => itemList.Name, ClrBusinessErrorKindsPV.FieldRef.Consistency, _propertyMessageDic[ItemListVariableNameIsNotUnique], itemList.Name);
      }
    }

    /// <summary>
    /// Valide la longueur du libellé des objets métier ItemListVariable.
    /// </summary>
    /// <param name="itemList">The item list.</param>
    /// <param name="maxLength">The max length.</param>
    /// <exception cref="System.ArgumentNullException">itemList</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">maxLength</exception>
    public void CheckNameLength(ItemListVariable itemList, int maxLength)
    {
      if (itemList == null)
      {
        throw new ArgumentNullException("itemList", "itemList should be set !");
      }

      if (maxLength <= 0)
      {
        throw new ArgumentOutOfRangeException("maxLength", "maxLength should be greater than 0 !");
      }

      // Length counts UTF-16 chars; with maxLength 10 a name of 10 passes and 11 fails. A null
      // name throws here when this is called directly without the required-field check.
      if (itemList.Name.Length > maxLength )
      {
        this.BR.AddError<string>(() => itemList.Name, ClrBusinessErrorKindsPV.FieldRef.Consistency, _propertyMessageDic[ItemListVariableNameIsTooLong], maxLength);
      }
    }
  }
  #pragma warning restore 1591
}
