using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of an import/export: its transport and the recipients of its report.</summary>
    public class IESettings
    {
        /// <summary>False once the settings were given by the caller (they are then not loaded again).</summary>
        public bool IsIESettingsLoadNeeded { get; set; } = true;

        public int? TransportKindId { get; set; }

        public HTTPTransportParameters HTTPTransportParameters { get; set; }

        public FTPTransportParameters FTPTransportParameters { get; set; }

        public SFTPTransportParameters SFTPTransportParameters { get; set; }

        public string RecipientLogError { get; set; }

        public string RecipientLogSuccess { get; set; }

        public string TextComplementBody { get; set; }

        /// <summary>True when a missing file is reported as an error rather than ending the run quietly.</summary>
        public bool IsFileMissingError { get; set; }

        /// <summary>The third on whose behalf the scheduled run is launched.</summary>
        public Guid? LaunchingThirdId { get; set; }
    }
}
