using System.Collections.Generic;

namespace Lanlavik.PV.Common.Report
{
    /// <summary>
    /// A line of the business report: an image resource key, a text resource key and the lines under it.
    /// </summary>
    public class BusinessLine
    {
        public string Image { get; set; }

        public string Text { get; set; }

        public List<BusinessLine> Lines { get; set; }
    }
}
