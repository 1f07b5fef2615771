using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Lanlavik.PV.Common.Wizard
{
    /// <summary>
    /// The download step of the eLMID wizard: the gauge of the module's wait manager (its data context's
    /// WizardWaitManager: Label, Position out of 100, or an indeterminate wait) while the TLG files are downloaded.
    /// </summary>
    public class ElmidModuleDownloadingTLGControl : UserControl
    {
        public ElmidModuleDownloadingTLGControl()
        {
            var label = new TextBlock { Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Center };
            label.SetBinding(TextBlock.TextProperty, new Binding("WizardWaitManager.Label"));
            var gauge = new ProgressBar { Minimum = 0, Maximum = 100, Height = 20, Margin = new Thickness(5) };
            gauge.SetBinding(RangeBase.ValueProperty, new Binding("WizardWaitManager.Position") { Mode = BindingMode.OneWay });
            gauge.SetBinding(ProgressBar.IsIndeterminateProperty, new Binding("WizardWaitManager.IsWaitIndeterminate") { Mode = BindingMode.OneWay });

            var panel = new StackPanel { Orientation = Orientation.Vertical, Width = 300, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(label);
            panel.Children.Add(gauge);
            Content = panel;
        }
    }
}
