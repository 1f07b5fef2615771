using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Import;

namespace Lanlavik.PV.Core.Export
{
    /// <summary>
    /// What the import and export wizard forms are opened with (their SetParam): the concept or the export run, how
    /// the wizard was launched, the selection it works on, the communication with the run's engine, and for an import
    /// the file to read, the active sheet and the confirmations to ask first.
    /// </summary>
    public class IEFormParameters
    {
        /// <summary>The concept imported or exported.</summary>
        public Concept Concept { get; set; }

        /// <summary>The export run (its task) chosen.</summary>
        public Guid ExportId { get; set; }

        /// <summary>How the wizard was launched.</summary>
        public LaunchMode LaunchMode { get; set; }

        /// <summary>The filter and the rows selected the wizard works on.</summary>
        public SelectionParameter Selection { get; set; }

        /// <summary>The communication with the run's engine.</summary>
        public IEVisualCommunication VisualCommunication { get; set; }

        /// <summary>The file to import (none: the user chooses it).</summary>
        public string FilePath { get; set; }

        /// <summary>The sheet active in the screen the import was launched from.</summary>
        public LookupSheet LookupActiveSheet { get; set; }

        /// <summary>Whether the import asks to confirm the harvest year first.</summary>
        public bool NeedHarvestYearConfirm { get; set; }

        /// <summary>Whether the import asks to confirm the harvest year and the farms first.</summary>
        public bool NeedHarvestYearFarmConfirm { get; set; }

        /// <summary>Whether the farms' confirmation checks their SIRET (else their PACAGE number).</summary>
        public bool NeedSiretInfos { get; set; }
    }
}
