using System;
using System.Globalization;
using System.Reflection;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Enum helpers of the product: attributes of a member and members from a text or a number.</summary>
    public static class EnumHelperPV
    {
        /// <summary>The attribute of the given type set on the enum member, or null.</summary>
        public static TAttribute GetAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            if (value == null)
                return null;

            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<TAttribute>();
        }

        /// <summary>The member of the enum whose data value or name is the text; null when none is.</summary>
        public static object GetValueOfEnum(Type enumType, string value)
        {
            ParameterHelper.CheckNullParameter(enumType, nameof(enumType));
            try
            {
                return EnumHelper.GetValueOfEnum(enumType, value);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>The member of the enum of that number.</summary>
        public static object GetValueOfEnum(Type enumType, int value)
        {
            ParameterHelper.CheckNullParameter(enumType, nameof(enumType));
            return Enum.ToObject(enumType, value);
        }

        /// <summary>The data value of the enum member (its code).</summary>
        public static string StringValueOf(this Enum value)
        {
            return value == null ? null : EnumHelper.GetDataValue(value);
        }

        /// <summary>The member of TEnum whose data value or name is the text; TEnum's default when none is
        /// (001 clears an alias on an unknown code, 003 compares an unknown country with ManagedCountry.Undefined).</summary>
        public static TEnum EnumValueOf<TEnum>(this string value) where TEnum : struct, Enum
        {
            object member = GetValueOfEnum(typeof(TEnum), value);
            return member == null ? default : (TEnum)member;
        }

        /// <summary>The data values of the flags set in the value, joined by commas, each quoted when asked (for a SQL IN list).</summary>
        public static string StringValuesOf(Enum value, bool quoted)
        {
            return string.Join(",", StringListValuesOf(value, quoted));
        }

        /// <summary>The data values of the flags set in the value (the value itself when it is not a combination), each quoted when asked.</summary>
        public static System.Collections.Generic.List<string> StringListValuesOf(Enum value, bool quoted)
        {
            var values = new System.Collections.Generic.List<string>();
            if (value == null)
                return values;
            long bits = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            foreach (Enum member in Enum.GetValues(value.GetType()))
            {
                long memberBits = Convert.ToInt64(member, CultureInfo.InvariantCulture);
                bool set = memberBits == bits || (memberBits != 0 && (bits & memberBits) == memberBits);
                if (set)
                {
                    string data = EnumHelper.GetDataValue(member);
                    values.Add(quoted ? "'" + data.Replace("'", "''") + "'" : data);
                }
            }
            return values;
        }

        /// <summary>The member of the master enum the child member belongs to (its <see cref="MasterEnumValueAttribute"/>);
        /// TMaster's default when the member names none.</summary>
        public static TMaster MasterEnumValueOf<TMaster, TChild>(TChild value) where TMaster : struct, Enum where TChild : struct, Enum
        {
            MasterEnumValueAttribute attribute = GetAttribute<MasterEnumValueAttribute>(value);
            return attribute == null ? default : (TMaster)Enum.ToObject(typeof(TMaster), attribute.MasterValue);
        }

        /// <summary>The members of the enum whose master (their <see cref="MasterEnumValueAttribute"/>) is the value, in declaration order.</summary>
        public static System.Collections.Generic.List<TEnum> ChildEnumValuesOf<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            var children = new System.Collections.Generic.List<TEnum>();
            foreach (FieldInfo field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                MasterEnumValueAttribute attribute = field.GetCustomAttribute<MasterEnumValueAttribute>();
                if (attribute != null && attribute.MasterValue != null && attribute.MasterValue.GetType() == typeof(TEnum) && value.Equals((TEnum)attribute.MasterValue))
                    children.Add((TEnum)field.GetValue(null));
            }
            return children;
        }
    }
}
