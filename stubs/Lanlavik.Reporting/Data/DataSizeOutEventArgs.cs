// Stand-in for Lanlavik.Reporting.Data.DataSizeOutEventArgs: raised once a step's data has grown past the allowed size.
using System;
using Lanlavik.Data;

namespace Lanlavik.Reporting.Data
{
    public class DataSizeOutEventArgs : EventArgs
    {
        public DataSizeOutAction Action { get; set; } = DataSizeOutAction.Continue;

        /// <summary>Context handed back to resume the document on the next step.</summary>
        public object Context { get; set; }

        /// <summary>Violations the handler reports with a Stop.</summary>
        public BusinessResult BusinessResult { get; set; }
    }
}
