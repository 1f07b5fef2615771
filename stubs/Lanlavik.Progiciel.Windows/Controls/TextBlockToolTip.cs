// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TextBlockToolTip (assembly IP.Windows): a text
// block that cuts its text with an ellipsis where it does not fit and then shows the whole text as its tool tip.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TextBlockToolTip : TextBlock
    {
        public TextBlockToolTip()
        {
            TextTrimming = TextTrimming.CharacterEllipsis;
            ToolTip = string.Empty;
        }

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            base.OnToolTipOpening(e);
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (DesiredSize.Width <= ActualWidth || string.IsNullOrEmpty(Text))
            {
                e.Handled = true;
                return;
            }
            ToolTip = Text;
        }
    }
}
