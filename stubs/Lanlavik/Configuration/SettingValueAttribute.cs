// Stand-in for the maker's framework class Lanlavik.Configuration.SettingValueAttribute: marks a property of a
// parameter section as a stored setting.
using System;
using System.Configuration;

namespace Lanlavik.Configuration
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingValueAttribute : SettingAttribute
    {
    }
}
