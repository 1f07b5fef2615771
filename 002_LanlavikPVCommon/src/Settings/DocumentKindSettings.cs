using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Default document of each document kind, for a company or one of its individuals. Loaded as a whole it
    /// holds the dictionary (document kind id, document id); a synchronised row holds one kind and its document.</summary>
    public class DocumentKindSettings : SettingsBase
    {
        /// <summary>Third of an individual's row; empty for the company row.</summary>
        public Guid ThirdId { get; set; }

        /// <summary>Default document id per document kind id.</summary>
        public Dictionary<int, Guid> DefaultDocumentDictionary { get; set; }

        /// <summary>Document kind of a single row.</summary>
        public int DocumentKindId { get; set; }

        /// <summary>Default document of a single row.</summary>
        public Guid DocumentId { get; set; }
    }
}
