using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>A leaf analysis in a lookup: its heading, without values.</summary>
    public class LookupLeafAnalysis
    {
        public LookupLeafAnalysis()
        {
        }

        /// <summary>The heading of an analysis (the lookups' data providers keep their caches up to date with the
        /// analyses the input screen saves).</summary>
        public LookupLeafAnalysis(LeafAnalysis analysis)
        {
            Id = analysis.Id;
            FarmGroupId = analysis.Description.FarmGroupId;
            LaboratoryId = analysis.Description.LaboratoryId;
            CollectDate = analysis.Description.CollectDate;
            AnalysisDate = analysis.Description.AnalysisDate;
            Name = analysis.Description.Name;
            Number = analysis.Description.Number;
            IsVisible = analysis.Description.IsVisible;
        }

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
