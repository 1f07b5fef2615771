using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Enum helpers of the product: attributes of a member and members from a text or a number.</summary>
    public static class EnumHelperPV
    {
        /// <summary>The attribute of the given type set on the enum member, or null; where several names give the member's
        /// value, the first of them that carries the attribute.</summary>
        public static TAttribute GetAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            if (value == null)
                return null;

            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => value.Equals(field.GetValue(null)))
                .Select(field => field.GetCustomAttribute<TAttribute>()).FirstOrDefault(attribute => attribute != null);
        }

        /// <summary>Whether the enum member is subject to a function's right (<see cref="EnumRightAttribute"/>).</summary>
        public static bool HasEnumRightAttribute(Enum value)
        {
            return GetAttribute<EnumRightAttribute>(value) != null;
        }

        /// <summary>The number of the function whose right the enum member is subject to; 0 when it is subject to none.</summary>
        public static int RightAttributeValueOf(Enum value)
        {
            return GetAttribute<EnumRightAttribute>(value)?.Function ?? 0;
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

        /// <summary>The part of a resource key that names the enum member (its name): the screens build their labels' keys
        /// with it.</summary>
        public static string ResourceValueOf(this Enum value)
        {
            return value?.ToString();
        }

        /// <summary>The data value of the enum member (its code).</summary>
        public static string StringValueOf(this Enum value)
        {
            return value == null ? null : EnumHelper.GetDataValue(value);
        }

        /// <summary>The member of TEnum whose data value or name is the text; TEnum's default when none is
        /// (001 clears an alias on an unknown code, 003 compares an unknown country with ManagedCountry.Undefined). TEnum
        /// may be a nullable enum (the plot loader reads an optional answer so): null when no member is found.</summary>
        public static TEnum EnumValueOf<TEnum>(this string value)
        {
            Type enumType = Nullable.GetUnderlyingType(typeof(TEnum)) ?? typeof(TEnum);
            if (!enumType.IsEnum)
                throw new ArgumentException("The type " + typeof(TEnum).Name + " is not an enum.", nameof(TEnum));

            object member = GetValueOfEnum(enumType, value);
            return member == null ? default : (TEnum)member;
        }

        /// <summary>The data values of the flags set in the value, joined by commas, each quoted when asked (for a SQL IN list).</summary>
        public static string StringValuesOf<TEnum>(TEnum value, bool quoted = false) where TEnum : struct, Enum
        {
            return StringValuesOf((Enum)value, quoted);
        }

        public static string StringValuesOf(Enum value, bool quoted = false)
        {
            return string.Join(",", StringListValuesOf(value, quoted));
        }

        /// <summary>The data values of the flags set in the value (the value itself when it is not a combination), each quoted when asked.</summary>
        public static System.Collections.Generic.List<string> StringListValuesOf(Enum value, bool quoted = false)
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
            return attribute == null ? default : (TMaster)Enum.ToObject(typeof(TMaster), attribute.Master);
        }

        /// <summary>The members of the enum whose master (their <see cref="MasterEnumValueAttribute"/>) is the value, in declaration order.</summary>
        public static System.Collections.Generic.List<TEnum> ChildEnumValuesOf<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            var children = new System.Collections.Generic.List<TEnum>();
            foreach (FieldInfo field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                MasterEnumValueAttribute attribute = field.GetCustomAttribute<MasterEnumValueAttribute>();
                if (attribute != null && attribute.Master != null && attribute.Master.GetType() == typeof(TEnum) && value.Equals((TEnum)attribute.Master))
                    children.Add((TEnum)field.GetValue(null));
            }
            return children;
        }

        /// <summary>The member of the given name (case sensitive); throws when there is none.</summary>
        public static TEnum GetEnumByName<TEnum>(string name) where TEnum : struct, Enum
        {
            return Enum.Parse<TEnum>(name);
        }

        /// <summary>The members of the flags enum set in the value, each value once (under its first name), in the order
        /// of their values: with noneAndComposites, None and the composite members wholly set in it as well; without,
        /// the single flags only.</summary>
        public static System.Collections.Generic.List<TEnum> GetAllSelectedItems<TEnum>(this TEnum value, bool noneAndComposites = true) where TEnum : struct, Enum
        {
            long bits = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            var items = new System.Collections.Generic.List<TEnum>();
            var seen = new System.Collections.Generic.HashSet<long>();
            foreach (string name in Enum.GetNames<TEnum>())
            {
                TEnum member = Enum.Parse<TEnum>(name);
                long memberBits = Convert.ToInt64(member, CultureInfo.InvariantCulture);
                bool single = memberBits != 0 && (memberBits & (memberBits - 1)) == 0;
                if ((single || noneAndComposites) && (bits & memberBits) == memberBits && seen.Add(memberBits))
                    items.Add(member);
            }
            items.Sort((a, b) => Convert.ToInt64(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToInt64(b, CultureInfo.InvariantCulture)));
            return items;
        }

        /// <summary>The members of the long flags enum set in the value (single flags only; None is left out), or,
        /// when asked, the composite members wholly set in it as well.</summary>
        public static System.Collections.Generic.List<TEnum> GetAllLongSelectedItems<TEnum>(TEnum value, bool withComposites) where TEnum : struct, Enum
        {
            return value.GetAllSelectedItems(withComposites).FindAll(member => Convert.ToInt64(member, CultureInfo.InvariantCulture) != 0);
        }

        /// <summary>The master members (MasterEnumValueAttribute) of the detail flags set in the value, each once, in the
        /// order of the master enum.</summary>
        public static TMaster[] MasterLongEnumValuesOf<TMaster, TEnum>(TEnum value) where TMaster : struct, Enum where TEnum : struct, Enum
        {
            long bits = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            var masters = new System.Collections.Generic.HashSet<TMaster>();
            foreach (FieldInfo field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                long memberBits = Convert.ToInt64(field.GetValue(null), CultureInfo.InvariantCulture);
                if (memberBits == 0 || (bits & memberBits) != memberBits)
                    continue;
                foreach (MasterEnumValueAttribute attribute in field.GetCustomAttributes<MasterEnumValueAttribute>())
                {
                    if (attribute.Master is TMaster master)
                        masters.Add(master);
                }
            }
            return Enum.GetValues<TMaster>().Where(masters.Contains).ToArray();
        }

        /// <summary>The detail members of one master member, as the long of their flags put together.</summary>
        public static long LongEnumValuesOfMaster<TMaster, TEnum>(TMaster master) where TMaster : struct, Enum where TEnum : struct, Enum
        {
            long bits = 0;
            foreach (FieldInfo field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetCustomAttributes<MasterEnumValueAttribute>().Any(attribute => master.Equals(attribute.Master)))
                    bits |= Convert.ToInt64(field.GetValue(null), CultureInfo.InvariantCulture);
            }
            return bits;
        }

        /// <summary>How many members' data values the value stands for (see <see cref="StringListValuesOf"/>).</summary>
        public static int CountValuesOf(Enum value)
        {
            return StringListValuesOf(value).Count;
        }

        /// <summary>How many members' data values the value stands for (the extension form of <see cref="CountValuesOf(Enum)"/>).</summary>
        public static int CountValuesOf<TEnum>(this TEnum value) where TEnum : struct, Enum
        {
            return CountValuesOf((Enum)value);
        }

        /// <summary>The master members of the detail members set in the value, each once, in the order of the master enum.</summary>
        public static System.Collections.Generic.List<TMaster> MasterEnumValuesOf<TMaster, TEnum>(this TEnum value) where TMaster : struct, Enum where TEnum : struct, Enum
        {
            return MasterLongEnumValuesOf<TMaster, TEnum>(value).ToList();
        }

        /// <summary>The detail members of one master member put together.</summary>
        public static TEnum EnumValuesOfMaster<TMaster, TEnum>(TMaster master) where TMaster : struct, Enum where TEnum : struct, Enum
        {
            return (TEnum)Enum.ToObject(typeof(TEnum), LongEnumValuesOfMaster<TMaster, TEnum>(master));
        }

        /// <summary>Each member of the master enum with its detail members (those whose <see cref="MasterEnumValueAttribute"/>
        /// names it), in declaration order; a master member no detail names has an empty list.</summary>
        public static System.Collections.Generic.Dictionary<TMaster, System.Collections.Generic.List<TEnum>> GetEnumsForMasterDataValues<TMaster, TEnum>() where TMaster : struct, Enum where TEnum : struct, Enum
        {
            var details = new System.Collections.Generic.Dictionary<TMaster, System.Collections.Generic.List<TEnum>>();
            foreach (TMaster master in Enum.GetValues(typeof(TMaster)))
            {
                if (!details.ContainsKey(master))
                    details.Add(master, GetEnumsForMasterDataValue<TMaster, TEnum>(master));
            }
            return details;
        }

        /// <summary>The detail members of one master member, in declaration order.</summary>
        public static System.Collections.Generic.List<TEnum> GetEnumsForMasterDataValue<TMaster, TEnum>(TMaster master) where TMaster : struct, Enum where TEnum : struct, Enum
        {
            var details = new System.Collections.Generic.List<TEnum>();
            foreach (FieldInfo field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                foreach (MasterEnumValueAttribute attribute in field.GetCustomAttributes<MasterEnumValueAttribute>())
                {
                    if (attribute.Master is TMaster value && value.Equals(master))
                    {
                        details.Add((TEnum)field.GetValue(null));
                        break;
                    }
                }
            }
            return details;
        }
    }
}
