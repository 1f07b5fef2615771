using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a supply selection.
    /// </summary>
    public class SupplySelectionDocumentParameters : DetailParameters
    {
    }
}
