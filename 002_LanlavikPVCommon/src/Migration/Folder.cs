using System.Collections.Generic;

namespace Lanlavik.PV.Common.Migration
{
    /// <summary>A customer's folder in the application migrated from: its farms, and whether one of them is in the domain already.</summary>
    public class Folder
    {
        public List<Exploitation> Exploitations { get; set; }

        public bool IsFarmInDomain { get; set; }
    }
}
