using System.Collections.Generic;

namespace Lanlavik.PV.Common.Platform
{
    /// <summary>What a partner platform order asks to import or export: the farms (by identification code), the subscription, the year, the last export and the statuses of the actions.</summary>
    public class IEDataFilter
    {
        /// <summary>Identification codes (SIRET) of the farms.</summary>
        public List<string> IdentificationCodes { get; set; }

        public string SubscriptionCode { get; set; }

        /// <summary>Harvest year; 0 for none.</summary>
        public int Year { get; set; }

        /// <summary>Date and time of the last export, as text.</summary>
        public string LastExportTimeStamp { get; set; }

        /// <summary>The action statuses to export, as the number of an ActionStatuses; 0 for none.</summary>
        public int ActionStatuses { get; set; }
    }
}
