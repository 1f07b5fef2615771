/*
 * Carries a right-hand value, a then value, an else value and a ConditionOperators choice as one
 * parameter object; it derives from DependencyObject so that Rhs, its only dependency property,
 * can be data-bound, while Then, Else and Operator are plain properties.
 */
using System.Windows;

namespace Lanlavik.PV.Core.Map.Converter
{
    public class ConditionalConverterParams : DependencyObject
    {
        public static readonly DependencyProperty RhsProperty = DependencyProperty.Register("Rhs", typeof(object), typeof(ConditionalConverterParams), new PropertyMetadata(null));

        #region Rhs

        public object Rhs
        {
            get { return GetValue(RhsProperty); }
            set { SetValue(RhsProperty, value); }
        }

        #endregion

        #region Then

        public object Then { get; set; }

        #endregion

        #region Else

        public object Else { get; set; }

        #endregion

        #region Operator

        public ConditionOperators Operator { get; set; }

        #endregion
    }
}
