using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.ComponentModel;
using static Lanlavik.Windows.ViewModel;
using Lanlavik.PV.Core.Map.Converter;
using System.Windows.Controls.Primitives;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using System.Windows;

using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>Implémente un convertisseur de valeur Windows-WPF pour la liaison entre une valeur de surface et le symbole d'unité de surface d'un {d:Link Lanlavik.PV.Core.Parcels.Plot.InputPlot.InputPlotForm}</summary>
    public class SurfaceUnitSymbolConverter : IValueConverter
    {
        #region Methods
        /// <summary>Convertit une valeur</summary>
        /// <param name="value">La valeur utilisée comme source de conversion.</param>
        /// <param name="targetType">Le type de la valeur de sortie.</param>
        /// <param name="parameter">Le paramètre de conversion utilisé. Dans notre cas le paramètre est un {d:Link Lanlavik.PV.Core.Map.Converter.BindingProxy}</param>
        /// <param name="culture">La culture de la conversion.</param>
        /// <returns>Une valeur convertit, ici une string correspondant au symbole de l'unité de surface correspondant.</returns>
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Stays 0 when the value is null.
            var count = 0;

            if (value != null)
            {
                // If parsing fails, TryParse leaves zero, so the count becomes 0 rather than an
                // exception.
                decimal valueDecimal;
                decimal.TryParse(value.ToString(), out valueDecimal);
                // Rounded to a whole number to pick the singular or plural symbol, for example 1.4
                // gives 1 and 2.6 gives 3.
                count = (int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Default, valueDecimal, 0);
            }


            // The parameter must be a BindingProxy, or the cast throws; its Data must be an
            // InputPlotForm, or the symbol lookup fails on null.
            var inputPlotForm = ((BindingProxy)parameter).Data as InputPlotForm;

            // Return default Domain unit if area unit is not in dictionary
            return GetSurfaceUnitSymbol(count, inputPlotForm);
        }

        /// <summary>ConvertBack n'est pas utilisée ici</summary>
        /// <param name="value">La valeur qui est produite par la valeur cible liable.</param>
        /// <param name="targetType">Le type de la valeur cible</param>
        /// <param name="parameter">Le paramètre de conversion utilisé.</param>
        /// <param name="culture">La culture de la conversion.</param>
        /// <returns>Retourne null.</returns>
        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return null;
        }
        #endregion

        #region Getters/Setters
        private static string GetSurfaceUnitSymbol(int count, InputPlotForm form)
        {
            // When no symbol exists for this count, the domain surface unit symbol is used.
            form.SurfaceUnitSymbols.TryGetValue(count, out var symbol);
            symbol = symbol ?? form.DomainSurfaceUnitSymbol;
            return symbol;
        }
        #endregion
    }
}
