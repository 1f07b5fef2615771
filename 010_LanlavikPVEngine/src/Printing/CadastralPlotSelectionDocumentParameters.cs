using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a cadastral plot selection.
    /// </summary>
    public class CadastralPlotSelectionDocumentParameters : DetailParameters
    {
    }
}
