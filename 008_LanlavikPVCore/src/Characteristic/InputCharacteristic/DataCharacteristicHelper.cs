/*
 * Builds one DataCharacteristic per characteristic definition, all bound to the same data id. Each
 * entry copies the definition's name, kind, length and digit limits, unit, value range, visibility
 * flags and item lists.
 */
namespace Lanlavik.PV.Core.Characteristic.InputCharacteristic
{
	using Lanlavik.PV.Common.Characteristic;
	using System = global::System;
	using System.Collections.Generic;

	public static class DataCharacteristicHelper
	{
		public static List<DataCharacteristic> GetCharacteristics(global::System.Guid id, List<Characteristic> characteristics)
		{
			List<DataCharacteristic> dataCharacteristics = new List<DataCharacteristic>();
			// The output keeps the input order with one entry per definition. An empty list gives
			// an empty result, and a null list throws when enumerated.
			foreach (Characteristic characteristic in characteristics)
			{
				// Boolean characteristics start at false. Every other kind starts with a null
				// value.
				DataCharacteristic dataCharacteristic = new DataCharacteristic()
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
					MinValue = characteristic.MinValue,
					MaxValue = characteristic.MaxValue,
					IsVisible = characteristic.IsVisible,
					IsVisibleInMaster = characteristic.IsVisibleInMaster,
					ItemLists = characteristic.ItemLists
				};
				dataCharacteristics.Add(dataCharacteristic);
			}
			return dataCharacteristics;
		}
	}
}
