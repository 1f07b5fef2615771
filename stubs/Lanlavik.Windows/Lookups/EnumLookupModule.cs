// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.EnumLookupModule: a lookup offering members of an enum
// (all of them unless LoadValues gives fewer), shown by their resource text.
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public abstract class EnumLookupModule<TModule, TEnum, TParams>
        : UILookupModuleBase<TModule, ValueEntity<TEnum>, EntityViewBase<ValueEntity<TEnum>>, TEnum, TParams, EntityViewBase<TParams>>
        where TEnum : struct, Enum where TParams : class
    {
        protected virtual IEnumerable<TEnum> LoadValues() => Enum.GetValues(typeof(TEnum)).Cast<TEnum>();

        protected override IEnumerable<ValueEntity<TEnum>> LoadEntities() => LoadValues().Select(v => new ValueEntity<TEnum>(v));

        protected override TEnum EntityToKey(ValueEntity<TEnum> entity) => entity.Value;

        /// <summary>The label of the member: the resource "prefix.Member" where the enum names its resource prefix
        /// (EnumDescription), else the member's name.</summary>
        protected override string ViewToText(EntityViewBase<ValueEntity<TEnum>> view)
        {
            TEnum value = view.Entity.Value;
            var description = (EnumDescriptionAttribute)Attribute.GetCustomAttribute(typeof(TEnum), typeof(EnumDescriptionAttribute));
            return description == null ? value.ToString() : ApplicationResources.Instance.GetString(description.ResourcePrefix + "." + value);
        }
    }
}
