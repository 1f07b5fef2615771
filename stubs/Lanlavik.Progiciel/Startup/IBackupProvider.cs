// Stand-in for the maker's framework interface Lanlavik.Progiciel.Startup.IBackupProvider: backups around domain changes.
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Startup
{
    public interface IBackupProvider
    {
        void AfterDomainCreated(DomainFilter createdDomainInfo);

        /// <summary>True when a backup was made before the domain is closed.</summary>
        bool BeforeDomainClosed();

        bool RestoreNewDomain(ApplicationDescription applicationInfo, out BusinessResult br);
    }
}
