using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>
    /// The selection a screen (an export, an import, a selection form) is opened on: the entities chosen and their
    /// concept, the filter they were taken with, the map sheet they were on, and how they are shown.
    /// </summary>
    public class SelectionParameter
    {
        /// <summary>Ids of the entities chosen.</summary>
        public List<Guid> SelectedIds { get; set; }

        /// <summary>The concept of the entities chosen.</summary>
        public Concept SelectedConcept { get; set; }

        /// <summary>The filter the entities were taken with (its default filter settings: farms, harvest year...).</summary>
        public FilterBase Filter { get; set; }

        /// <summary>The map sheet the entities were chosen on.</summary>
        public Guid SheetId { get; set; }

        public string SheetName { get; set; }

        /// <summary>The fertilizing tool (OAD) the selection is exported to.</summary>
        public Guid OADFertilizingId { get; set; }

        /// <summary>Whether the detail of the selection is hidden.</summary>
        public bool DetailHidden { get; set; }

        /// <summary>Whether only the current entity is shown.</summary>
        public bool DisplayCurrentOnly { get; set; }
    }
}
