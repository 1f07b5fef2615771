using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Fields (plots) whose crop-protection records a smartphone sends on, and whether the recording is finished.</summary>
    public class SendProphylDatasParams
    {
        public List<Guid> FieldIds { get; set; } = new List<Guid>();

        public bool RecordingFinished { get; set; }
    }
}
