using System;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Answer of ReportingService.GetIfm: the report description (in Stream) and the name of its file.
    /// </summary>
    public class GetIfmResponse : ResponseBase
    {
        public string IfmFileName { get; set; }
    }
}
