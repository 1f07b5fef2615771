using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a fertilizer delivery note selection.
    /// </summary>
    public class FertilizerDeliveryNoteSelectionDocumentParameters : DetailParameters
    {
    }
}
