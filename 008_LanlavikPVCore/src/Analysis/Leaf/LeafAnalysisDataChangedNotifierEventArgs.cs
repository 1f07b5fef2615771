/*
 * Carries the leaf analyses that were added, updated and deleted in one change notification as
 * event data; any of the three lists may be null, and the lookup provider skips null lists.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf {
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Analysis.Leaf;
    
    public class LeafAnalysisDataChangedNotifierEventArgs : EventArgs {
        
        public List<LeafAnalysis> Added { get; private set; }
        
        public List<LeafAnalysis> Updated { get; private set; }
        
        public List<LeafAnalysis> Deleted { get; private set; }
        
        public LeafAnalysisDataChangedNotifierEventArgs(List<LeafAnalysis> added, List<LeafAnalysis> updated, List<LeafAnalysis> deleted) {
            this.Added = added;
            this.Updated = updated;
            this.Deleted = deleted;
        }
    }
}
