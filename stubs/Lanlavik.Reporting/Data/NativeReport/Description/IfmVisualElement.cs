// Stand-in for Lanlavik.Reporting.Data.NativeReport.Description.IfmVisualElement: an element laid out on the report (report, container, iteration block, data variable, image).
using System.Collections.Generic;

namespace Lanlavik.Reporting.Data.NativeReport.Description
{
    public class IfmVisualElement : IfmElement
    {
        public ComponentIfmType ElementType { get; set; }

        /// <summary>Value the element shows (a data variable, the image of a map); null when it shows none.</summary>
        public IfmElement ElementValue { get; set; }

        /// <summary>Name of the value shown, null when the element shows none.</summary>
        public string ElementValueName
        {
            get { return ElementValue?.ApplicationName; }
        }

        /// <summary>Size of the element, in pixels.</summary>
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>Child elements keyed by their order in the parent.</summary>
        public SortedList<int, IfmVisualElement> OrderedChildrenElements { get; } = new SortedList<int, IfmVisualElement>();
    }
}
