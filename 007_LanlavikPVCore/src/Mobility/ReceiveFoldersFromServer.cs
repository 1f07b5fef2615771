/*
 * Builds the list of sync folders a mobile device may receive, one per farm group that the
 * third-party service returns under a custom loading level. Run authenticates the token and then
 * delegates to the static builder, which SendFolderToDataServer also calls to check that a posted
 * folder belongs to the caller. Each folder carries the farm group id in braced form, the deployed
 * application version and the upper-cased customer id. A second pass then blanks any customer id
 * that the user directory does not list, so ClientId ends up either empty or a known upper-case
 * id.
 */
namespace Lanlavik.PV.Core.Mobility
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Mobility.SmartSync;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Common.UserDirectory;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.ServiceModel.Configuration;

#pragma warning disable SA1649 // File name should match first type name

    /// <summary>
    /// Request to complete the tree  from the server according to the rights.
    /// </summary>
    public sealed class ReceiveFoldersFromServer : MobileServiceBase<ReceiveFoldersFromServerParams, List<SmartFolder>>
    {
        /// <summary>
        /// Run this request to create.
        /// </summary>
        /// <param name="param">The parameters for the treatment.</param>
        /// <returns>List of <see cref="SmartFolder"/>.</returns>
        public override List<SmartFolder> Run(ReceiveFoldersFromServerParams param)
        {
            this.AfterTokenAuthentication();
            return InternalReceiveFolderFromServer();
        }

        /// <summary>
        /// Internal method to build SmartFolder List.
        /// </summary>
        /// <returns>List of <see cref="SmartFolder"/>.</returns>
        public static List<SmartFolder> InternalReceiveFolderFromServer()
        {
            List<SmartFolder> step = new List<SmartFolder>();
            LookupFarmGroupFilter loadFilter = new LookupFarmGroupFilter { GetAllFarmGroups = false };
            loadFilter.LoadingLevel = LoadingLevel.Custom;

            BusinessResult br;
            LookupFarmGroupCollection fgList = new LoadThirdService().LoadFarmGroups(loadFilter, out br);

            // A violation and a null collection both yield an empty list rather than an exception,
            // so a failed load looks the same as a caller with no farm groups.
            if (br.HasViolations())
            {
                return step;
            }

            if (fgList == null)
            {
                return step;
            }

            // The same deployed version is written as both ApplicationVersion and FolderVersion of
            // every folder.
            string appSourceVersion = ConfigurationDeployment.ApplicationInformations.Version;
            SmartFolder folder;
            foreach (LookupFarmGroup fg in fgList)
            {
                // Id uses the braced "B" Guid format, which SendFolderToDataServer parses back
                // with new Guid. ClientId is upper-cased here so it matches the upper-cased set
                // built in RemoveUnkownClientId.
                folder = new SmartFolder
                {
                    Id = fg.Id.ToString("B"),
                    Name = fg.Name,
                    Organism = FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Organism,
                    ApplicationVersion = appSourceVersion,
                    FolderVersion = appSourceVersion,
                    Radical = "PV",
                    ClientId = string.IsNullOrEmpty(fg.CustomerId) ? string.Empty : fg.CustomerId.ToUpperInvariant(),
                };
                step.Add(folder);
            }

            // Runs after all folders are built because it changes them in place.
            RemoveUnkownClientId(step);
            return step;
        }

        /// <summary>
        /// Loads the client ids from the user directory and upper-cases them into a set. It then
        /// blanks the ClientId of any folder not in that set, and folders with an empty id are
        /// skipped. For example, a folder with "AB12" keeps it only if the directory returns "ab12"
        /// or "AB12".
        /// </summary>
        private static void RemoveUnkownClientId(List<SmartFolder> folders)
        {
            BusinessResult br = new BusinessResult();
            HashSet<string> listeDesClients = new HashSet<string>(
                Lanlavik.PV.Common.UserDirectory.PVUserDirectoryService.GetClientIds(null, br).Select(item => item.ToUpperInvariant()));
            // The directory result is checked before any folder is changed.
            br.CheckBr();

            foreach (var folder in folders)
            {
                if (folder.ClientId == string.Empty)
                {
                    continue;
                }

                if (!listeDesClients.Contains(folder.ClientId))
                {
                    folder.ClientId = string.Empty;
                }
            }
        }
    }
}
