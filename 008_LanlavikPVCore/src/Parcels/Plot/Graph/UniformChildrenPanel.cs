/*
 * Lays out children side by side, giving each visible child an equal share of the width and the
 * full height, while collapsed children take no slot.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{ 
    public class UniformChildrenPanel : StackPanel   
    {
        public UniformChildrenPanel()
        {
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            int visibleChildren = 0;
            foreach (object child in this.Children)
            {
                if (((UIElement)child).Visibility != Visibility.Collapsed)
                    visibleChildren++;
            }
            // With no visible children the count is 0, so each gets zero width.
            Rect finalRect = new Rect(0, 0, visibleChildren == 0 ? 0 : arrangeSize.Width / visibleChildren, arrangeSize.Height);
            double width = finalRect.Width;

            foreach (UIElement child in Children)
            {
                // Collapsed children are still arranged at the current slot, but X advances only
                // for visible ones; for example, a width of 300 with 3 visible children gives
                // slots at 0, 100 and 200.
                child.Arrange(finalRect);
                if (child.Visibility != Visibility.Collapsed)
                    finalRect.X += width;
            }
            return arrangeSize;
        }
    }    
}
