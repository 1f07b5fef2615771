// Stand-in for the Visifire chart library's class Visifire.Charts.ElementData (assembly WPFVisifire.Charts): what the
// chart puts in the Tag of a shape it draws, the chart element (a data point) the shape stands for.
using System.Windows;

namespace Visifire.Charts
{
    public class ElementData
    {
        /// <summary>The chart element the shape stands for.</summary>
        public FrameworkElement Element { get; set; }

        /// <summary>The name of the shape in the element's drawing.</summary>
        public string VisualElementName { get; set; }
    }
}
