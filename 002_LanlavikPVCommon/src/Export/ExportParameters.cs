using System.Collections.Generic;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>Parameters of an export: its description, file layout and transport.</summary>
    public class ExportParameters : IEParametersBase
    {
        /// <summary>The date filter of the export.</summary>
        public ExportFilterDatas ExportFilterDatas { get; set; } = new ExportFilterDatas();

        /// <summary>The exported concepts, in their order, each with its variables.</summary>
        public List<ExportConcept> ExportConcepts { get; set; }

        /// <summary>The concept the export was opened on (the selection it was started from).</summary>
        public Concept SelectedConcept { get; set; }

        /// <summary>The ids of the entities of that concept selected when the export was started.</summary>
        public List<System.Guid> SelectedIds { get; set; }

        /// <summary>The farms the export covers.</summary>
        public List<FarmInfoExport> FarmExports { get; set; }

        /// <summary>The third the export is sent to, when the settings ask for one.</summary>
        public FarmInfoExport RecipientThird { get; set; }

        /// <summary>The Farmstar offer the export is made for.</summary>
        public FarmStarOfferKind FarmStarOfferKind { get; set; }
    }
}
