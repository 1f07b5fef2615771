/*
 * Backup provider that does no work, registered with StartupManager scope. AfterDomainCreated does
 * nothing, BeforeDomainClosed always returns false, and RestoreNewDomain returns true with a new,
 * empty BusinessResult, so callers see a successful restore without any data being restored.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Startup;

namespace Lanlavik.PV.Common.Authentication
{
    /// <summary>
    /// Fournie le backup silencieux
    /// </summary>
    public class SilentBackupProvider : IBackupProvider
    {
        public static ObjectDescription<SilentBackupProvider> Description = new ObjectDescription<SilentBackupProvider>(ObjectScope.StartupManager);

        public void AfterDomainCreated(DomainFilter createdDomainInfo)
        {
            // rien à faire
        }

        public bool BeforeDomainClosed()
        {
            return false;
        }

        public bool RestoreNewDomain(ApplicationDescription applicationInfo, out BusinessResult br)
        {
            br = new BusinessResult();
            return true;
        }
    }
}
