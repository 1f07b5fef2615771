/*
 * A WPF control derived from UIControl that adds one bindable list of strings, stored as a
 * dependency property, to its XAML-defined layout.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Logique d'interaction pour InputFertiWeatherControl.xaml
    /// </summary>
    public partial class InputFertiWeatherControl : UIControl
    {
        #region Attributes

        /// <summary>
        /// Registered with a null default and no change callback, so the list reads null until a
        /// binding or caller supplies one.
        /// </summary>
        public static readonly DependencyProperty DataUsedInCurrentMethodProperty = DependencyProperty.Register("DataUsedInCurrentMethod", typeof(List<string>), typeof(InputFertiWeatherControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Données utilisées dans la méthode en cours
        /// </summary>
        public List<string> DataUsedInCurrentMethod
        {
            // Adding or removing items in the returned list raises no property-change
            // notification; only assigning a new list does.
            get { return (List<string>)GetValue(DataUsedInCurrentMethodProperty); }
            set { SetValue(DataUsedInCurrentMethodProperty, value); }
        }

        #endregion

        #region Constructors

        public InputFertiWeatherControl()
        {
            // Builds the XAML content; named layout elements exist only after this call.
            InitializeComponent();
        }

        #endregion
    }
}
