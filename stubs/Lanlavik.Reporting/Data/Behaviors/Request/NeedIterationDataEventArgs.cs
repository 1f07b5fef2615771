// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs: the engine asks for the records of one iteration.
using System;
using System.Data;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public class NeedIterationDataEventArgs : EventArgs
    {
        public NeedIterationDataEventArgs(Iteration iteration)
        {
            Iteration = iteration;
        }

        /// <summary>Iteration whose records are asked for; its parents stand on their current record.</summary>
        public Iteration Iteration { get; }

        /// <summary>Records of the iteration, set by the handler; left null, the iteration has no record.</summary>
        public IDataReader DataSource { get; set; }

        /// <summary>Set by the handler when the records given are all the iteration has (no further request for it).</summary>
        public bool IsDataCompleted { get; set; }
    }
}
