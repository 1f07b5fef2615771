// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.DynamicCell: a cell of a grid column
// whose kind of data is known per row (text, number, date, yes/no, list or lookup): it stands for the property of the row's
// view it shows, with the input format of its kind.
using System;
using System.Reflection;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class DynamicCell : IPropertyDescriptor
    {
        private readonly object _view;

        public DynamicCell(object view, string propertyName, DynamicDataType dataType)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            Name = propertyName;
            DataType = dataType;
        }

        /// <summary>The property of the row's view the cell shows.</summary>
        public string Name { get; }

        public DynamicDataType DataType { get; }

        public int? MaxLength { get; set; }

        public bool FixedDecimal { get; set; }

        public bool FixedInteger { get; set; }

        /// <summary>Whether pasting keeps only the digits and separators of what is pasted.</summary>
        public bool PasteOnlyNumericCharacters { get; set; }

        public string FormatText { get; set; }

        /// <summary>The lookup offering the values, for a lookup or list cell.</summary>
        public LookupKind LookupKind { get; set; }

        /// <summary>The value of the property in the view (the row's view when none is given).</summary>
        public object GetValue(object view)
        {
            object source = view ?? _view;
            PropertyInfo property = source.GetType().GetProperty(Name);
            return property?.GetValue(source);
        }
    }
}
