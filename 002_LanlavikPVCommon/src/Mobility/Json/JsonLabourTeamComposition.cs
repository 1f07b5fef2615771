using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>The farm labours of a team for one harvest year, as sent to the mobile application.</summary>
    public class JsonLabourTeamComposition
    {
        public string HarvestYearId { get; set; }

        public List<string> ThirdIds { get; set; }
    }
}
