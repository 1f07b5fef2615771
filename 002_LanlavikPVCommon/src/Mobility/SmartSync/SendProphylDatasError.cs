using System;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>An error met while sending crop-protection records, with the field it concerns when known.</summary>
    public class SendProphylDatasError
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public Guid? FieldId { get; set; }
    }
}
