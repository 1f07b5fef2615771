// Stand-in for the maker's framework markup extension Loc (assembly IP.Windows, in the presentation xmlns): the text of a
// key of the application's resources, followed by the text of a suffix key (a colon...) when one is given.
using System;
using System.Windows.Markup;

namespace Lanlavik.Windows.Markup
{
    public class LocExtension : MarkupExtension
    {
        /// <summary>The key of the text.</summary>
        public string Key { get; set; }

        /// <summary>The key of a text put after it; none: nothing.</summary>
        public string SuffixKey { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string text = ApplicationResources.Instance.GetString(Key);
            return string.IsNullOrEmpty(SuffixKey) ? text : text + ApplicationResources.Instance.GetString(SuffixKey);
        }
    }
}
