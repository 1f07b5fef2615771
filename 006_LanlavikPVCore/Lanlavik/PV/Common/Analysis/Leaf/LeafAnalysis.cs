using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>A leaf analysis: its description, major elements and trace elements.</summary>
    public class LeafAnalysis
    {
        public Guid Id { get; set; }

        public LeafAnalysisDescription Description { get; set; } = new LeafAnalysisDescription();

        public LeafAnalysisElements Elements { get; set; } = new LeafAnalysisElements();

        /// <summary>Null when no trace element was analysed.</summary>
        public LeafAnalysisMicronutrients Micronutrients { get; set; }

        /// <summary>A copy of the analysis whose description and values are objects of their own.</summary>
        public LeafAnalysis Clone()
        {
            var clone = (LeafAnalysis)MemberwiseClone();
            clone.Description = Description?.Copy();
            clone.Elements = Elements?.Copy();
            clone.Micronutrients = Micronutrients?.Copy();
            return clone;
        }
    }
}
