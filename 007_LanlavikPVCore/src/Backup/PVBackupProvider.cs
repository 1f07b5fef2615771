using Lanlavik.PV.Common;
using System;
using System.Globalization;
using Lanlavik.PV.Core.Initialization;

namespace Lanlavik.PV.Core.Backup
{
    /// <summary>
    /// Class responsible to backup the PlantVision
    /// Main description : Backup PlantVision Database
    /// SubDescriptions :
    /// - Backup PlantVision Reporting Database
    /// </summary>
    [BackupRegisterAttribute(ID_PROVIDER_FOR_DESCRIPTION, true)]
    public class PVBackupProvider : ContainerProvider
    {
        /// <summary>
        /// Identifies this provider's description; the registration attribute and the parent/sub
        /// description split both key on it, so changing it detaches existing backups from this
        /// provider.
        /// </summary>
        private const string ID_PROVIDER_FOR_DESCRIPTION = "C64CB6DC-0433-4f6b-AB12-FBF1D507A85C";
        private static Guid IdProviderForDescription { get { return new Guid(ID_PROVIDER_FOR_DESCRIPTION); } }
        /// <summary>
        /// Id of the business info that carries the domain id; restore finds it by this value, so
        /// backup and restore must agree on it.
        /// </summary>
        private const string lanlavikDomainIdBIId = "60E64DB8-A76C-4869-AC09-68E91F6FEA6D";

        /// <summary>
        /// Add Sub-Descriptions
        /// </summary>
        /// <param name="containerDescription">Main Container description</param>
        protected override void CompleteSubDescriptions(ContainerDescription containerDescription)
        {
            //Create sub-description container
            var containerPVReportingDescription = new ContainerDescription(BackupProviderTechnicHelper.IdProviderForDescription, containerDescription);

            // Add the business info of the parent description to the sub-description too
            foreach (BusinessInfo businessInfo in containerDescription.BusinessInfos)
            {
                containerPVReportingDescription.AddBusinessInfo(businessInfo);
            }
            // The display name is resolved with the current culture, while the value is written
            // with the invariant culture so a restore reads the same digits on any machine.
            string businessInfoName = FrameworkResources.Instance.GetStringByLanguage("Core.Backup.LanlavikDomainId", CultureInfo.CurrentCulture);

            Data.BusinessResult br;
            // The business info attaches itself to the parent description in its constructor; the
            // business result from the domain lookup is not checked here.
            new BusinessInfo(new Guid(lanlavikDomainIdBIId), businessInfoName, containerDescription)
                .Value = PVContextService.GetLanlavikDomain(out br).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Create elements
        /// </summary>
        /// <param name="containerGenerated">Container to add elements to</param>
        protected override void CreateElementOfContainer(Container containerGenerated)
        {
            //Nothing to do
        }

        /// <summary>
        /// Restore the element of the container (if there is)
        /// </summary>
        /// <param name="containerParent">Container to fill</param>
        protected override void RestoreElementOfContainer(Container containerParent)
        {
            // Assumes the provider context is always a BackupProviderContext; any other context
            // gives a null and a NullReferenceException.
            var restoreArgs = (ProviderContext as BackupProviderContext).RestoreArgs;
            // Geographic data is reattached only when restoring into a new domain; a restore into
            // the same domain leaves it as it is.
            if (restoreArgs.RestoreNewDomain)
            {
                //restore database
                string baseName = restoreArgs.ContextConnection.BaseName;

                // getting lanlavik domain id
                BusinessInfo businessInfoLanlavikDomainId = null;
                foreach (BusinessInfo businessInfo in containerParent.ContainerDescription.BusinessInfos)
                {
                    // Compares as text ignoring case, because Guid.ToString yields lowercase while
                    // the constant is uppercase.
                    if (businessInfo.Id.ToString().Equals(lanlavikDomainIdBIId, StringComparison.OrdinalIgnoreCase))
                    {
                        businessInfoLanlavikDomainId = businessInfo;
                    }
                }

                string lanlavikDomainId = null;
                // Backups made without the domain business info still restore, falling back to the
                // default domain id.
                if (businessInfoLanlavikDomainId != null)
                {
                    lanlavikDomainId = businessInfoLanlavikDomainId.Value;
                }
                else
                {
                    // By default, the 101 domain id is used
                    lanlavikDomainId = "101";
                }

                var initializationService = new InitializationService();
                // The connection is already dereferenced above, so these null-conditionals only
                // pass a null data source when the connection has none.
                initializationService.AttachGeoDataBase(baseName, lanlavikDomainId, restoreArgs?.ContextConnection?.DataSource);
            }
        }
    }
}
