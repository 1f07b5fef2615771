using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>Description of a leaf analysis: name, number, dates and farm group.</summary>
    public class LeafAnalysisDescription
    {
        public string Name { get; set; }

        public string Number { get; set; }

        public DateTime CollectDate { get; set; }

        public DateTime AnalysisDate { get; set; }

        public Guid FarmGroupId { get; set; }

        /// <summary>Laboratory that made the analysis; null when unknown.</summary>
        public Guid? LaboratoryId { get; set; }

        public string Comment { get; set; }

        public bool IsVisible { get; set; }

        internal LeafAnalysisDescription Copy() => (LeafAnalysisDescription)MemberwiseClone();
    }
}
