using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>A leaf analysis in a lookup: its heading, without values.</summary>
    public class LookupLeafAnalysis
    {
        public Guid Id { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid? LaboratoryId { get; set; }

        public DateTime CollectDate { get; set; }

        public DateTime AnalysisDate { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public bool IsVisible { get; set; }
    }
}
