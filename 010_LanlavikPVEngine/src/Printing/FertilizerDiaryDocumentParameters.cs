using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the fertilizer diary.
    /// </summary>
    public class FertilizerDiaryDocumentParameters : PlotSelectionWithActionDocumentParameters
    {
    }
}
