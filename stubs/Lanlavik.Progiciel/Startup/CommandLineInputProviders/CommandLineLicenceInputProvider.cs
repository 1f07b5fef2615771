// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.CommandLineInputProviders.CommandLineLicenceInputProvider:
// the licence input of a start from the command line: the terms of use are accepted only when the command line says
// so (/AcceptTermsOfUse).
using System;
using System.Linq;

namespace Lanlavik.Progiciel.Startup.CommandLineInputProviders
{
    public class CommandLineLicenceInputProvider : ILicenceInputProvider
    {
        public virtual bool AcceptTermsOfUse(string licenceName)
        {
            return Environment.GetCommandLineArgs().Contains("/AcceptTermsOfUse", StringComparer.OrdinalIgnoreCase);
        }
    }
}
