// Stand-in for the maker's framework markup extensions of the application's pages (assembly IP.Windows), named in XAML
// without a prefix: {Loc Key=...} gives the application's text of a key (followed by the text of SuffixKey, such as a
// colon), {Entry Key=...} binds to the entry (property) of that name of the page's module (its data context), and
// {BindEntry Key=...} binds to a command entry of it the same way.
using System;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "Lanlavik.Windows.Markup")]

namespace Lanlavik.Windows.Markup
{
    public class LocExtension : MarkupExtension
    {
        public string Key { get; set; }

        public string SuffixKey { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string text = ApplicationResources.Instance.GetString(Key);
            return string.IsNullOrEmpty(SuffixKey) ? text : text + ApplicationResources.Instance.GetString(SuffixKey);
        }
    }

    public class EntryExtension : MarkupExtension
    {
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => new Binding(Key).ProvideValue(serviceProvider);
    }

    public class BindEntryExtension : MarkupExtension
    {
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => new Binding(Key).ProvideValue(serviceProvider);
    }
}
