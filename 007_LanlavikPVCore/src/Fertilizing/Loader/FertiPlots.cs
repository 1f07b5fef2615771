using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.Loader
{
    /// <summary>
    /// Gives way to access FertiPlots.
    /// </summary>
    internal class FertiPlots
    {
        private readonly Dictionary<Guid, FertiPlot> _indexPlotId;
        private readonly Dictionary<Guid, FertiPlot> _indexId;
        private readonly List<FertiPlot> _content;

        /// <summary>
        /// Constructor
        /// </summary>
        public FertiPlots()
        {
            _indexPlotId = new Dictionary<Guid, FertiPlot>();
            _indexId = new Dictionary<Guid, FertiPlot>();
            _content = new List<FertiPlot>();
        }

        /// <summary>
        /// FertiPlots
        /// </summary>
        public List<FertiPlot> Content
        {
            get { return _content; }
        }

        /// <summary>
        /// FertiPlot Ids
        /// </summary>
        public IEnumerable<Guid> Ids
        {
            get { return _indexId.Keys; }
        }

        /// <summary>
        /// PlotId
        /// </summary>
        public IEnumerable<Guid> PlotIds
        {
            get { return _indexPlotId.Keys; }
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return _indexId.Count; }
        }




        /// <summary>
        /// add a FertiPlot
        /// </summary>
        /// <param name="toAdd"></param>
        public void Add(FertiPlot toAdd)
        {
            // Every plot is appended here even when its Id is already indexed, so Content can hold
            // more entries than Count reports.
            _content.Add(toAdd);
            if (toAdd.FertiPlotDescription.PlotId != Guid.Empty)
            {
                // Plots with an empty PlotId are left out of this index, so GetByPlotId never
                // finds them; a repeated PlotId replaces the earlier plot.
                _indexPlotId[toAdd.FertiPlotDescription.PlotId] = toAdd;
            }
            // A repeated Id overwrites the earlier entry, so Count and Ids reflect distinct Ids
            // only.
            _indexId[toAdd.Id] = toAdd;
        }

        /// <summary>
        /// Get By Plot Id
        /// </summary>
        /// <param name="plotId"></param>
        /// <returns>FertiPlot</returns>
        internal FertiPlot GetByPlotId(Guid plotId)
        {
            // Returns null when nothing matches instead of throwing.
            _indexPlotId.TryGetValue(plotId, out var fertiPlot);
            return fertiPlot;
        }

        /// <summary>
        /// Method to get the FertiPlot.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>FertiPlot</returns>
        internal FertiPlot Get(Guid id)
        {
            // Returns null for an unknown Id, so callers must check the result.
            _indexId.TryGetValue(id, out var fertiPlot);
            return fertiPlot;
        }
    }
}
