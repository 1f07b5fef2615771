using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a farm labor selection.
    /// </summary>
    public class FarmLaborSelectionDocumentParameters : DetailParameters
    {
    }
}
