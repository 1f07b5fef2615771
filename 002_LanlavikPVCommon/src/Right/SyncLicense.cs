using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The licence a synchronisation carries from a site to another: the client, its secondary licence (as the
    /// licence service gives it) and the PV commercial modules it holds, by code.</summary>
    public class SyncLicense
    {
        public string ClientId { get; set; }

        /// <summary>The secondary licence file, as a stream (the framework reads and installs it so).</summary>
        public System.IO.Stream SecondaryLicense { get; set; }

        public Dictionary<string, short> LicenseCommercialModules { get; set; }
    }
}
