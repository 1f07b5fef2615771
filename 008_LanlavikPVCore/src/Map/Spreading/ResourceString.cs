/*
 * Markup extension that turns its ResourceKey into a string from ApplicationResources.Instance
 * each time XAML asks for the value.
 */
using System;
using System.Windows.Markup;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ResourceString : MarkupExtension
    {
        public string ResourceKey { get; set; }

        public ResourceString(string key)
        {
            this.ResourceKey = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ApplicationResources.Instance.GetString(ResourceKey);
        }
    }
}
