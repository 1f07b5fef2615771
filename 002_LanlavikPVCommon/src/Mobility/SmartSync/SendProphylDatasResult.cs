using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Outcome of sending crop-protection records: one result per requested field, and the errors met.</summary>
    public class SendProphylDatasResult
    {
        public List<ProphylResults> Results { get; } = new List<ProphylResults>();

        public List<SendProphylDatasError> Errors { get; } = new List<SendProphylDatasError>();
    }
}
