using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lanlavik.PV.Core.Map.Converter
{
    /// <summary>
    /// Classe du SwitchConverter.
    /// </summary>
    public class SwitchConverterCase
    {
        /// <summary>
        /// Obtient ou définit la valeur à comparer.
        /// </summary>
        public Object Rhs { get; set; }

        /// <summary>
        /// Obtient ou définit la valeur retournée en cas valeur true.
        /// </summary>
        public Object Then { get; set; }
    }

    /// <summary>
    /// Classe des paramètres du SwitchConverter.
    /// </summary>
    [ContentProperty("Cases")]
    public class SwitchConverterParams
    {
		#region Constructeurs

        /// <summary>
        /// Constructeur par défaut de <see cref="SwitchConverterParams"/>.
        /// </summary>
        public SwitchConverterParams()
        {
            // Created empty so XAML content can add cases without allocating the list.
            this.Cases = new List<SwitchConverterCase>();
        }

		#endregion

        #region Propriétés

        /// <summary>
        /// Obtient ou définit le convertisseur.
        /// </summary>
        public IValueConverter LhsConverter { get; set; }

        /// <summary>
        /// Obtient ou définit les cas de la liste.
        /// </summary>
        public List<SwitchConverterCase> Cases { get; set; }

        /// <summary>
        /// Obtient ou définit la valeur par défaut retournée.
        /// </summary>
        public Object Default { get; set; }

		#endregion
    }

    /// <summary>
    /// Classe de création du SwitchConverter.
    /// </summary>
    [ContentProperty("Parameters")]
    public class SwitchConverter : IValueConverter
    {
        #region Propriétés

        /// <summary>
        /// Obtient ou définit la liste des paramètres.
        /// </summary>
        public SwitchConverterParams Parameters { get; set; }

        #endregion
		#region Méthodes

        /// <summary>
        /// Méthode de conversion.
        /// Permet de modifier le format des données source avant de les transmettre à la cible, ou de les retourner dans l'autre sens.
        /// </summary>
        /// <param name="value">Les données source.</param>
        /// <param name="targetType">Le type du binding cible.</param>
        /// <param name="parameter">Le paramètre à utiliser.</param>
        /// <param name="culture">La culture à utiliser dans le convertisseur.</param>
        /// <returns>Les données converties.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A ConverterParameter, when given, takes priority over the Parameters property; a
            // parameter of another type throws an InvalidCastException here.
            SwitchConverterParams switchParams = (SwitchConverterParams)parameter;
            if (switchParams == null)
            {
                // With neither source set, switchParams stays null and the next line throws.
                switchParams = this.Parameters;
            }
            if (switchParams.LhsConverter != null)
            {
                // The optional pre-converter receives the same parameter, so it sees the
                // SwitchConverterParams object too.
                value = switchParams.LhsConverter.Convert(value, targetType, parameter, culture);
            }
            // Cases are checked in list order and the first match wins, so with duplicate Rhs
            // values only the earlier Then is ever returned.
            foreach (SwitchConverterCase switchCase in switchParams.Cases)
            {
                // Object.Equals matches null with null and otherwise needs equal values of
                // compatible types: an XAML string "1" never equals an int 1.
                if (Object.Equals(value, switchCase.Rhs))
                {
                    return switchCase.Then;
                }
            }
            // Returned when no case matches or the list is empty; null if Default is unset.
            return switchParams.Default;
        }

        /// <summary>
        /// Méthode inverse de conversion.
        /// Permet de modifier le format des données cible avant de les renvoyer à la source, ou de les retourner dans l'autre sens.
        /// </summary>
        /// <param name="value">Les données cible.</param>
        /// <param name="targetType">Le type du binding source.</param>
        /// <param name="parameter">Le paramètre à utiliser.</param>
        /// <param name="culture">La culture à utiliser dans le convertisseur.</param>
        /// <returns>Les données convertie en source format.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a two-way binding that writes back will throw.
            throw new NotImplementedException();
        }

		#endregion
    }
}
