// Stand-in for the maker's framework class Lanlavik.Data.EnumHelper: maps enum members to and from their stored (data) values.
using System;
using System.Globalization;
using System.Reflection;

namespace Lanlavik.Data
{
    public static class EnumHelper
    {
        /// <summary>
        /// The data value of the member: the one its EnumValueDescription (on any of its names) gives, else its number as text.
        /// </summary>
        /// <summary>The text of the enum member in the application's resources (key "EnumType.Member").</summary>
        public static string GetResourceString(this Enum value)
        {
            return value == null ? null : ApplicationResources.Instance.GetString(value.GetType().Name + "." + value);
        }

        /// <summary>The text of the member of that enum in the application's resources (key "EnumType.Member").</summary>
        public static string GetResourceString<T>(T value) where T : struct, Enum
        {
            return GetResourceString((Enum)value);
        }

        public static string GetDataValue(this Enum value)
        {
            if (value == null)
                return null;

            // Several names may share the number (aliases) and ToString gives any one of them: the description is
            // read from the name ToString gives, else from any other name of the same number.
            FieldInfo field = value.GetType().GetField(value.ToString());
            EnumValueDescriptionAttribute attribute = field?.GetCustomAttribute<EnumValueDescriptionAttribute>();
            if (attribute == null)
            {
                foreach (FieldInfo alias in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (value.Equals(alias.GetValue(null)) && (attribute = alias.GetCustomAttribute<EnumValueDescriptionAttribute>()) != null)
                        break;
                }
            }
            if (attribute?.DataValue != null)
                return attribute.DataValue;

            return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The resource key of the member: the one its EnumValueDescription gives, else "EnumType.Member" (the key
        /// GetResourceString reads).</summary>
        public static string GetResourceId(this Enum value)
        {
            if (value == null)
                return null;

            EnumValueDescriptionAttribute attribute = value.GetType().GetField(value.ToString())?.GetCustomAttribute<EnumValueDescriptionAttribute>();
            return attribute?.ResourceKey ?? value.GetType().Name + "." + value;
        }

        /// <summary>The data values of the single-bit members set in a flags value (aliases of one bit counted once); "0" for
        /// a value with no bit set.</summary>
        public static System.Collections.Generic.IEnumerable<string> GetFlagedDataValues<TEnum>(this TEnum value) where TEnum : struct, Enum
        {
            long bits = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (bits == 0)
            {
                yield return GetDataValue((Enum)value);
                yield break;
            }
            for (int bit = 0; bit < 64; bit++)
            {
                long flag = 1L << bit;
                if ((bits & flag) != 0)
                    yield return GetDataValue((Enum)Enum.ToObject(typeof(TEnum), flag));
            }
        }

        /// <summary>The number of the member.</summary>
        public static int GetNumericValue(this Enum value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The number of the member, the enum named (the equipment guidance writes).</summary>
        public static int GetNumericValue<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            return GetNumericValue((Enum)value);
        }

        public static string GetDataValue<TEnum>(this TEnum value) where TEnum : struct, Enum
        {
            return GetDataValue((Enum)value);
        }

        /// <summary>
        /// The member whose data value is the given one; failing that, the member of that name or number.
        /// </summary>
        public static TEnum GetValueOfEnum<TEnum>(string dataValue) where TEnum : struct, Enum
        {
            return (TEnum)GetValueOfEnum(typeof(TEnum), dataValue);
        }

        public static TEnum GetValueOfEnum<TEnum>(int dataValue) where TEnum : struct, Enum
        {
            return GetValueOfEnum<TEnum>(dataValue.ToString(CultureInfo.InvariantCulture));
        }

        public static object GetValueOfEnum(Type enumType, string dataValue)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                EnumValueDescriptionAttribute attribute = field.GetCustomAttribute<EnumValueDescriptionAttribute>();
                if (attribute != null && string.Equals(attribute.DataValue, dataValue, StringComparison.Ordinal))
                    return field.GetValue(null);
            }

            if (dataValue != null && Enum.TryParse(enumType, dataValue, true, out object result))
                return result;

            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "'{0}' is no value of {1}.", dataValue, enumType.Name), nameof(dataValue));
        }
    }
}
