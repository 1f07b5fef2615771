using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>
    /// The content of a mobile synchronisation folder ("folder data exchange"): one list per concept.
    /// Every public property is a list (the comparer of 023 reads them all as IList).
    /// </summary>
    public class JsonFolderDataExchange
    {
        public List<JsonSetting> Settings { get; set; }

        public List<JsonUnit> Units { get; set; }
    }
}
