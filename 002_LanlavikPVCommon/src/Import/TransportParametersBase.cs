using System;
using Lanlavik.PV.Common.Export;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// Settings common to every transport of an import/export: the file, the transport kind and the local file settings.
    /// </summary>
    public abstract class TransportParametersBase
    {
        /// <summary>Name of the file to fetch or send; may hold the wildcards * and ?.</summary>
        public string FileName { get; set; }

        public TransportKind TransportKind { get; set; }

        /// <summary>How the flow is cut.</summary>
        public FlowCutKind FlowCutKind { get; set; }

        /// <summary>Folder settings: for remote transports, FilePath is the remote folder.</summary>
        public FileTransportParameters FileTransportParameters { get; set; }

        public DateTime? LastExportTimestamp { get; set; }
    }
}
