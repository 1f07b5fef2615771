// Stand-in for the maker's framework class Lanlavik.Configuration.ParameterSectionBase: a section of stored settings.
// Its settings are its properties marked [SettingValue]; they are read and written by the provider named by the
// class's [SettingsProvider] (the owner's when it names none), under the group of its [SettingsGroupName]. A section
// built with an owner is saved and reloaded with it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace Lanlavik.Configuration
{
    public abstract class ParameterSectionBase : SettingsBase
    {
        private readonly List<ParameterSectionBase> _sections = new List<ParameterSectionBase>();

        protected ParameterSectionBase() : this(null)
        {
        }

        protected ParameterSectionBase(ParameterSectionBase owner)
        {
            owner?._sections.Add(this);

            Type type = GetType();
            SettingsProvider provider = CreateProvider(type) ?? owner?.Provider ?? new LocalFileSettingsProvider();
            provider.Initialize(provider.GetType().Name, null);
            Provider = provider;

            var providers = new SettingsProviderCollection { provider };
            var properties = new SettingsPropertyCollection();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.GetCustomAttribute<SettingValueAttribute>() == null)
                    continue;

                var setting = new SettingsProperty(property.Name)
                {
                    PropertyType = property.PropertyType,
                    Provider = provider,
                    SerializeAs = SettingsSerializeAs.String,
                    DefaultValue = null
                };
                setting.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
                properties.Add(setting);
            }

            var context = new SettingsContext();
            context["GroupName"] = type.GetCustomAttribute<SettingsGroupNameAttribute>()?.GroupName ?? type.FullName;
            Initialize(context, properties, providers);
        }

        /// <summary>The provider that stores the settings of this section.</summary>
        public SettingsProvider Provider { get; }

        /// <summary>Forgets the values read, so they are read again from the store on next use.</summary>
        public void Reload()
        {
            PropertyValues.Clear();
            foreach (ParameterSectionBase section in _sections)
                section.Reload();
        }

        /// <summary>Stores the values of this section and of its sections.</summary>
        public override void Save()
        {
            base.Save();
            foreach (ParameterSectionBase section in _sections)
                section.Save();
        }

        private static SettingsProvider CreateProvider(Type type)
        {
            var attribute = type.GetCustomAttribute<SettingsProviderAttribute>();
            return attribute == null ? null : (SettingsProvider)Activator.CreateInstance(Type.GetType(attribute.ProviderTypeName, true));
        }
    }
}
