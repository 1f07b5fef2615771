/*
 * Adds a characteristic entry for a data id to a view list, and indexes a view list by
 * characteristic id. AddCharacteristic copies a definition into a new DataCharacteristic and adds
 * it after calling BeginEdit on the list. GetCharacteristicValuesToDisplay maps each view by its
 * CharacteristicId.
 */
namespace Lanlavik.PV.Core.Characteristic.InputCharacteristic
{
	using Lanlavik.PV.Common.Characteristic;
	using Lanlavik.Windows.Data;
	using System = global::System;
	using System.Collections.Generic;

	public static class DataCharacteristicViewHelper
	{
		public static void AddCharacteristic(global::System.Guid id, Characteristic characteristic, ListView<DataCharacteristicView> characteristics)
		{
			// Value starts as false for Boolean kinds and null for every other kind.
			DataCharacteristic newCharacteristic = new DataCharacteristic()
			{
				CharacteristicId = characteristic.Id,
				DataId = id,
				Name = characteristic.Name,
                Value = characteristic.Kind == CharacteristicKind.Boolean ? (object)false : null,
                Kind = characteristic.Kind,
				MaxLength = characteristic.MaxLength,
				IntegerNumber = characteristic.IntegerNumber,
				DecimalNumber = characteristic.DecimalNumber,
				UnitName = characteristic.UnitName,
				IsVisible = characteristic.IsVisible,
				IsVisibleInMaster = characteristic.IsVisibleInMaster,
				ItemLists = characteristic.ItemLists
			};
			characteristics.BeginEdit();
			characteristics.AddEntityWithoutMove(newCharacteristic);
		}

		public static Dictionary<global::System.Guid, DataCharacteristicView> GetCharacteristicValuesToDisplay(ListView<DataCharacteristicView> characteristics)
		{
			Dictionary<global::System.Guid, DataCharacteristicView> map = new Dictionary<global::System.Guid, DataCharacteristicView>();
			// A null list yields an empty map instead of an exception.
			if (characteristics == null)
			{
				return map;
			}
			for (int i = 0; i < characteristics.Count; i++)
			{
				// Dictionary.Add throws ArgumentException when two views share a CharacteristicId.
				// For example, views for ids A then B give A→first view and B→second view.
				map.Add(characteristics[i].CharacteristicId, characteristics[i]);
			}
			return map;
		}
	}
}
