using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Printing settings of a domain or a user (PV.PrintingSettings): the last paths and mail address used,
    /// and whether the printing date is shown on the documents.</summary>
    public class PrintingSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public string LastPdfPath { get; set; }

        public string LastMailAddress { get; set; }

        public string LastRptxPath { get; set; }

        /// <summary>Whether the printing date is shown on the documents.</summary>
        public bool IsPrintingDateDisplayed { get; set; }
    }
}
