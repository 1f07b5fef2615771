using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a harvest year selection.
    /// </summary>
    public class HarvestYearSelectionDocumentParameters : DetailParameters
    {
    }
}
