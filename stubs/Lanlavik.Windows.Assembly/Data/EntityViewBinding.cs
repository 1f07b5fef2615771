// Stand-in for the maker's framework markup extension Lanlavik.Windows.Data.EntityViewBinding (assembly Lanlavik.Windows):
// the binding of a column to a property of its rows' views, given as the view's property description (the view's
// ...Property static): a two-way binding on the property's name.
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Data
{
    public class EntityViewBinding : MarkupExtension
    {
        /// <summary>The view's property bound.</summary>
        public IPropertyDescriptor Path { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Path?.Name) { Mode = BindingMode.TwoWay };
        }
    }
}
