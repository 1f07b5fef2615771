using System;

namespace Lanlavik.PV.Common
{
    /// <summary>Parameters of a streamed service call that takes one id (the farm of a registry request...).</summary>
    public class StreamingPrimitivesParameters
    {
        public Guid GuidParameters { get; set; }
    }
}
