/*
 * Bundles the settings UnitConverter reads from its converter parameter as dependency properties,
 * so each one can be set or bound in XAML.
 */
using System.Windows;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Map.Converter
{
    public class UnitConverterParameters : DependencyObject
    {
        /// <summary>
        /// A null Unit, which is the default, means a conversion factor of 1, and no symbol is
        /// appended or stripped.
        /// </summary>
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(LookupUnit), typeof(UnitConverterParameters), new PropertyMetadata(null));
        /// <summary>
        /// Null by default, in which case the number is written with ToString and the culture.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(UnitConverterParameters), new PropertyMetadata(null));
        /// <summary>
        /// False by default; when true and a Unit is set, the symbol follows the number after one
        /// space.
        /// </summary>
        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(bool), typeof(UnitConverterParameters), new PropertyMetadata(false));

        #region Unit

        public LookupUnit Unit
        {
            get { return (LookupUnit)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        #endregion

        #region Format

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        #endregion

        #region Symbol

        public bool Symbol
        {
            get { return (bool)GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }

        #endregion
    }
}
