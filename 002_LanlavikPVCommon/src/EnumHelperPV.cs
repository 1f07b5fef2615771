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
        public static string StringValueOf(Enum value)
        {
            return value == null ? null : EnumHelper.GetDataValue(value);
        }
    }
}
