using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a plot selection.
    /// </summary>
    public class PlotSelectionDocumentParameters : DetailParameters
    {
    }
}
