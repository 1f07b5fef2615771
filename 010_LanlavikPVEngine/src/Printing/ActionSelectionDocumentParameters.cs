using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a action selection.
    /// </summary>
    public class ActionSelectionDocumentParameters : DetailParameters
    {
        /// <summary>
        /// 1 when the actions of the undersown crops are printed with those of the plot; any other value leaves them out.
        /// </summary>
        public short IsUndersownActionIncluded { get; set; }
    }
}
