using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Base of the printing settings of a document: a settings row of one document (DocumentId), for a customer
    /// (ThirdId) or, with an empty ThirdId, the default row of the domain.
    /// </summary>
    public abstract class PrintingSettingsBase : SettingsBase
    {
        /// <summary>Id of the document (kind of print) the settings are for.</summary>
        public Guid DocumentId { get; set; }

        /// <summary>Id of the customer the settings are for; empty for the default settings.</summary>
        public Guid ThirdId { get; set; }
    }
}
