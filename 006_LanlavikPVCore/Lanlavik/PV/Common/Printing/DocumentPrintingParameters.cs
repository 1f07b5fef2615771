using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// What a print screen is opened with (the parameter of its ShowDialog): the document to print, the entities chosen
    /// in the screen it is opened from (their ids, the filter they were listed with, the kind of that screen) and the
    /// parameters of the printing of those entities.
    /// </summary>
    public class DocumentPrintingParameters
    {
        /// <summary>The code of the document the print screen opens on.</summary>
        public DocumentCodes DocumentCode { get; set; }

        /// <summary>The ids of the entities chosen in the screen the printing is asked from.</summary>
        public List<Guid> SelectedIds { get; set; }

        /// <summary>The filter the entities were listed with in that screen.</summary>
        public FilterBase InputFilter { get; set; }

        /// <summary>The kind of the screen the printing is asked from (none when it is asked from the printing menu).</summary>
        public InputKinds InputKind { get; set; }

        /// <summary>The parameters of the printing of the chosen entities (which printing of a plot, a farm...).</summary>
        public DetailPrintingParameters DetailPrintingParameters { get; set; }
    }
}
