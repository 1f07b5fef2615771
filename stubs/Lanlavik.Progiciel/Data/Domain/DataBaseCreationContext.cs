// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.DataBaseCreationContext: what the database of a new domain is made for.
using Lanlavik.Progiciel.Data.Licence;

namespace Lanlavik.Progiciel.Data.Domain
{
    public class DataBaseCreationContext
    {
        /// <summary>The licence of the client the domain is made for (its country and language).</summary>
        public InstalledLicence Licence { get; set; }
    }
}
