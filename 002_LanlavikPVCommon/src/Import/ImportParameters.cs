using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Parameters of an import: its description, file layout, transport, concepts and associations.</summary>
    public class ImportParameters : IEParametersBase
    {
        /// <summary>True when the parameters are to be loaded again from the database before the run.</summary>
        public bool NeedToLoadImportParameters { get; set; }

        /// <summary>What the file's labels are matched to (crops, units, operations...).</summary>
        public IEAssociations IEAssociations { get; set; }

        /// <summary>The imported concepts; the first one is the main concept, whose variables the file's columns fill.</summary>
        public List<ImportConcept> ImportConcepts { get; set; }

        /// <summary>The intra-plot options shown by the wizard.</summary>
        public VisualImportOption VisualImportOpt { get; set; }
    }
}
