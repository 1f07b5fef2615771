// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.StartupGeneralConfiguration: what the start knows
// of the application's domains.
using System.Collections.Generic;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Startup
{
    public class StartupGeneralConfiguration
    {
        public List<DomainContextInformation> ApplicationDomainsList { get; set; }
    }
}
