using Lanlavik.PV.Common.Printing.Report;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Description of a printable document: name, version, code, kind and the kind of data it prints.</summary>
    public class DocumentDescription
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Code { get; set; }

        /// <summary>Kind of the document; 0 when not chosen.</summary>
        public int DocumentKindId { get; set; }

        public PrintingDataKind PrintingDataKind { get; set; }

        /// <summary>Id of the computed right a user needs to print the document; null when it needs none.</summary>
        public int? ComputedRightId { get; set; }

        /// <summary>Concept of the document's kind (PV_System.DocumentKind.ConceptId).</summary>
        public int DocumentKindConceptId { get; set; }

        public short IsVisible { get; set; }
    }
}
