// Stand-in for Lanlavik.Reporting.Data.DataTimeoutEventArgs: raised on an iteration record once a step has run longer than allowed.
using System;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.Reporting.Data
{
    public class DataTimeoutEventArgs : EventArgs
    {
        public DataTimeoutEventArgs(Iteration iteration)
        {
            Iteration = iteration;
        }

        /// <summary>Iteration the engine was filling when the time ran out.</summary>
        public Iteration Iteration { get; }

        /// <summary>Whether the engine goes on or stops the step; Continue unless the handler says otherwise.</summary>
        public DataTimeoutAction Action { get; set; } = DataTimeoutAction.Continue;

        /// <summary>Context handed back to resume the document on the next step.</summary>
        public object Context { get; set; }
    }
}
