using System;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of ReportingService.GetIfm: the document whose report description is asked.
    /// </summary>
    public class GetIfmParameters
    {
        public Guid DocumentId { get; set; }
    }
}
