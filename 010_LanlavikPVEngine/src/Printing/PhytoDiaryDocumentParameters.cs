using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the phytosanitary diary.
    /// </summary>
    public class PhytoDiaryDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
    }
}
