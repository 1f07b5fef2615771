// Stand-in for the maker's framework markup extension Lanlavik.I18N.I18N (assembly Lanlavik.I18N): the text of a key of
// the application's resources.
using System;
using System.Windows.Markup;

namespace Lanlavik.I18N
{
    public class I18NExtension : MarkupExtension
    {
        /// <summary>The key of the text.</summary>
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ApplicationResources.Instance.GetString(Key);
        }
    }
}
