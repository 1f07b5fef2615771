// Stand-in for the maker's framework class Lanlavik.Configuration.ParameterPropertyInfo: describes a setting of a
// parameter section (its name and type).
using System;
using System.Configuration;

namespace Lanlavik.Configuration
{
    public class ParameterPropertyInfo
    {
        public ParameterPropertyInfo(SettingsProperty property)
        {
            Property = property;
        }

        public SettingsProperty Property { get; }

        public string Name => Property?.Name;

        public Type PropertyType => Property?.PropertyType;
    }
}
