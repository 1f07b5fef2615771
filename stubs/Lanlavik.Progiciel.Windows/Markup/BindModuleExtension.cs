// Stand-in for the maker's framework markup extensions BindModule and ViewCommand (assembly IP.Windows, in the presentation
// xmlns): a binding to a value of the page's module (its data context), both ways, and to a view command of the module.
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lanlavik.Windows.Markup
{
    public class BindModuleExtension : MarkupExtension
    {
        public BindModuleExtension()
        {
        }

        public BindModuleExtension(string path)
        {
            Path = path;
        }

        /// <summary>The name of the module's value.</summary>
        [ConstructorArgument("path")]
        public string Path { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Path) { Mode = BindingMode.TwoWay }.ProvideValue(serviceProvider);
        }
    }

    public class ViewCommandExtension : MarkupExtension
    {
        public ViewCommandExtension()
        {
        }

        public ViewCommandExtension(string name)
        {
            Name = name;
        }

        /// <summary>The name of the module's view command.</summary>
        [ConstructorArgument("name")]
        public string Name { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Name) { Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);
        }
    }
}
