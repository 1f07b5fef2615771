using System;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>A document sent by a smartphone to be recorded.</summary>
    public class RequestAddDocumentParams
    {
        public Guid Id { get; set; }

        public string PlateformId { get; set; }

        public string Name { get; set; }

        public DateTime UtcDate { get; set; }

        public long Size { get; set; }

        public DateTime LastModificationUtcDate { get; set; }
    }
}
