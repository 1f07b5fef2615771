using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters specific to one kind of document, set by its reporting request in InitParameters and read by the iterations through ReportingRequest.SpecificParameters.
    /// </summary>
    public class DetailParameters
    {
    }
}
