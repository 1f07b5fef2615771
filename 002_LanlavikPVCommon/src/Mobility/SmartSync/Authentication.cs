using System.Collections.Generic;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The domains a smartphone may sign in to.</summary>
    public class Authentication
    {
        public List<Domain> Domains { get; set; }

        public bool AutoConnect { get; set; }
    }
}
