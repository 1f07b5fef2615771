using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Islet;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A concept an import fills, with the variables read from the file's columns.</summary>
    public class ImportConcept
    {
        /// <summary>The concept (PV.IE_Concept.ConceptId).</summary>
        public Concept Concept { get; set; }

        /// <summary>The key the imported items are recognised by (PV.IEConceptKey); empty: none.</summary>
        public Guid ConceptKeyId { get; set; }

        public bool IsMain { get; set; }

        /// <summary>True when the concept keeps a trace of the imported items (PV_System.IEConcept.IsTraceManaged).</summary>
        public bool IsTraceManaged { get; set; }

        /// <summary>True when only the trace of the items is saved (the items already exist for the farms).</summary>
        public bool? IsSaveOnlyTrace { get; set; }

        /// <summary>Kind of the islets the import creates.</summary>
        public PVIsletKinds IsletKind { get; set; }

        public List<ImportVariable> ImportVariables { get; set; }

        /// <summary>The secondary concepts imported with this one (PV_System.SecondaryConcept), each with its variables.</summary>
        public List<ImportConcept> ImportSecondaryConcept { get; set; }

        /// <summary>For each concept whose key is rebuilt from the file (this one or a linked one), the variables of its key.</summary>
        public Dictionary<Concept, List<ImportVariable>> ConceptAndKeyVariables { get; set; }

        /// <summary>Same as ConceptAndKeyVariables for the keys of referential (national) items.</summary>
        public Dictionary<Concept, List<ImportVariable>> ConceptAndKeyVariableRNs { get; set; }

        /// <summary>For each concept, the variables whose values label its associations.</summary>
        public Dictionary<Concept, List<ImportVariable>> AssociationLabelVariables { get; set; }
    }
}
