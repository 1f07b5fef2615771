/*
 * Bundles the application information, the customer, user and mobility kinds, the farm, the
 * harvest year, the service address and the context level. LastSyncDate is a non-nullable
 * DateTime, so one never set reads as DateTime.MinValue.
 */
using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common
{
    /// <summary>What the window title is built from (see InformationHelper.GetTitle).</summary>
    public class TitleInformations
    {
        public ApplicationInformation ApplicationInformation { get; set; }

        public CustomerKind CustomerKind { get; set; }

        public UserKind UserKind { get; set; }

        public OrganismMobilityMode OrganismMobilityMode { get; set; }

        public DateTime LastSyncDate { get; set; }

        public string FarmName { get; set; }

        public int HarvestYear { get; set; }

        public string ServiceUri { get; set; }

        public PVContextLevel PVContextLevel { get; set; }
    }
}
