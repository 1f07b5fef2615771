namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Analysis.IrrigationWater;

    /// <summary>
    /// Event arguments describing the irrigationWater analyzes changed in database.
    /// </summary>
    public class IrrigationWaterAnalysisDataChangedNotifierEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the list with added irrigationWater analyzes in database.
        /// </summary>
        /// <value>The list with added irrigationWater analyzes in database.</value>
        public List<IrrigationWaterAnalysis> Added
        {
            // Settable only in the constructor, so each event instance keeps the lists it was
            // raised with.
            get;
            private set;
        }

        /// <summary>
        /// Gets the list with updated irrigationWater analyzes in database.
        /// </summary>
        /// <value>The list with updated irrigationWater analyzes in database.</value>
        public List<IrrigationWaterAnalysis> Updated
        {
            // As with Added, only the constructor assigns this list.
            get;
            private set;
        }
        /// <summary>
        /// Gets the list with deleted irrigationWater analyzes in database.
        /// </summary>
        /// <value>The list with deleted irrigationWater analyzes in database.</value>
        public List<IrrigationWaterAnalysis> Deleted
        {
            // As with Added, only the constructor assigns this list.
            get;
            private set;
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IrrigationWaterAnalysisDataChangedNotifierEventArgs"/> class.
        /// </summary>
        /// <param name="added">The added.</param>
        /// <param name="updated">The updated.</param>
        /// <param name="deleted">The deleted.</param>
        public IrrigationWaterAnalysisDataChangedNotifierEventArgs(List<IrrigationWaterAnalysis> added, List<IrrigationWaterAnalysis> updated, List<IrrigationWaterAnalysis> deleted)
        {
            // The lists are stored as passed, not copied, and are not checked for null, so a
            // listener sees any later change a sender makes to them.
            Added = added;
            Updated = updated;
            Deleted = deleted;
        }
        #endregion
    }
}
