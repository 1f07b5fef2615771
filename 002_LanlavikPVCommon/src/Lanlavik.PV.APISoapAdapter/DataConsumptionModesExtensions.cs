using System;
using Lanlavik.Data;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>Reads a data consumption mode code.</summary>
    public static class DataConsumptionModesExtensions
    {
        /// <summary>The mode whose code (data value) or name is the text, ignoring case; Undefined for an empty or unknown code.</summary>
        public static DataConsumptionModes ToDataConsumptionModes(this string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return DataConsumptionModes.Undefined;
            foreach (DataConsumptionModes mode in Enum.GetValues(typeof(DataConsumptionModes)))
            {
                if (string.Equals(EnumHelper.GetDataValue(mode), code, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(mode.ToString(), code, StringComparison.OrdinalIgnoreCase))
                    return mode;
            }
            return DataConsumptionModes.Undefined;
        }
    }
}
