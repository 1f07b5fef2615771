// Stand-in for the maker's framework class Lanlavik.Windows.Controls.WizardPage (assembly IW.Windows): a page of a
// WizardControl, shown when the wizard is at its step (StepId, a name or a WizardStepId, else the page's name).
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class WizardPage : TabItem
    {
        public static readonly DependencyProperty StepIdProperty =
            DependencyProperty.Register("StepId", typeof(object), typeof(WizardPage), new PropertyMetadata(null));

        /// <summary>The step (its name, or the module's WizardStepId) at which the page is shown.</summary>
        public object StepId
        {
            get => GetValue(StepIdProperty);
            set => SetValue(StepIdProperty, value);
        }
    }
}
