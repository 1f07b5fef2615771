/*
 * Builds a cost graph control for the action in the first bound value of a multi-binding, then
 * optionally sets its support id and amount kind and has an input action module load that action's
 * costs. It returns null when the first value is not an ActionView, and converting back is
 * unsupported.
 */
namespace Lanlavik.PV.Core.Economic
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
    using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Action.InputAction;
    using Lanlavik.PV.Core.Economic.Action;

    public sealed class ToolTipActionCostContentConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The values array must hold at least one element; a null or non-ActionView first
            // value gives null.
            if (values[0] is ActionView)
            {
                ActionView view = values[0] as ActionView;
                // Create a view from the values[0] to simulate what you are showing on the BubbleView in order to preserve MVVM
                var actionCostView = new ActionCostGraphUserControl();
                actionCostView.Action = view;
                actionCostView.ShowAmountKindBar = false;
                // Each optional slot is used only when the array is long enough and the value has
                // the expected type, so a missing, null or mistyped value leaves that property at
                // the control's default.
                if (Enumerable.Count(values) > 1 && values[1] != null && values[1] is Guid)
                {
                    actionCostView.SupportId = (Guid)values[1];
                }
                if (Enumerable.Count(values) > 2 && values[2] != null && values[2] is AmountKind)
                {
                    actionCostView.AmountKind = (AmountKind)values[2];
                }
                if (Enumerable.Count(values) > 3 && values[3] != null && values[3] is InputActionModule)
                {
                    (values[3] as InputActionModule).LoadActionForCost(view);
                }
                return actionCostView;
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
