using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of an import/export: its transport and the recipients of its report.</summary>
    public class IESettings : SettingsBase
    {
        /// <summary>The third the report of the run is sent to.</summary>
        public Guid? RecipientThird { get; set; }

        public FileTransportParameters FileTransportParameters { get; set; }

        /// <summary>The task's concepts and whether these settings choose each one.</summary>
        public List<ChoiceConcept> IEChoiceDatas { get; set; }

        /// <summary>Id of the concept settings (PV.IEConceptSettings) the choices and the intra-plot option belong to.</summary>
        public Guid ConceptSettingsId { get; set; }

        public IntraPlotSettings IntraPlotSetting { get; set; }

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
