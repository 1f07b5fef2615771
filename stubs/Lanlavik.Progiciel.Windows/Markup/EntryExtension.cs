// Stand-in for the maker's framework markup extensions Entry and BindEntry (assembly IP.Windows, in the presentation
// xmlns): a binding to the entry of the control's data context (its module) that the key names: a value to show (Entry)
// or a command to run (BindEntry).
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lanlavik.Windows.Markup
{
    public class EntryExtension : MarkupExtension
    {
        /// <summary>The name of the data context's entry.</summary>
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Key) { Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);
        }
    }

    public class BindEntryExtension : MarkupExtension
    {
        /// <summary>The name of the data context's entry.</summary>
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Key).ProvideValue(serviceProvider);
        }
    }
}
