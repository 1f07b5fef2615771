using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a equipment selection.
    /// </summary>
    public class EquipmentSelectionDocumentParameters : DetailParameters
    {
    }
}
