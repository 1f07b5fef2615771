// Stand-in for the maker's framework class Lanlavik.Windows.Controls.WizardPage (assembly IW.Windows): a page of a
// WizardControl, shown when the wizard is at its step (StepId, else the page's name).
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class WizardPage : TabItem
    {
        public static readonly DependencyProperty StepIdProperty =
            DependencyProperty.Register("StepId", typeof(string), typeof(WizardPage), new PropertyMetadata(null));

        public string StepId
        {
            get => (string)GetValue(StepIdProperty);
            set => SetValue(StepIdProperty, value);
        }
    }
}
