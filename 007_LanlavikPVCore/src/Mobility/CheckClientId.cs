#region

using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;

#endregion

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    ///     Checks the client id.
    /// </summary>
    public class CheckClientId : MobileServiceBase<Guid, string>
    {
        /// <summary>
        ///     Runs this mobile service bas.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>The client id.</returns>
        /// <exception cref="Lanlavik.Data.BusinessResultException">Folder not found.</exception>
        public override string Run(Guid param)
        {
            AfterTokenAuthentication();

            var clientId = ServiceContext.Current.ClientId;

            //  Récupération du ParentClientId à partir de la table des dossiers smartphone
            var folders = ReceiveFoldersFromServer.InternalReceiveFolderFromServer();
            // The Guid constructor throws on a folder Id that is not a valid Guid string, which
            // ends the search for the whole request.
            var matchedFolder = folders?.Find(i => new Guid(i.Id) == param);
            if (matchedFolder != null)
            {
                // The parent client id is read from the folder that
                // matched param.
                var parentClientId = matchedFolder.ClientId;
                var overwriteClientId = clientId;
                // Falls back to the caller's client id when the folder has no parent client id.
                if (!string.IsNullOrEmpty(parentClientId) && !string.Equals(clientId, parentClientId))
                    overwriteClientId = parentClientId;

                return overwriteClientId;
            }

            // Also thrown when the folder list is null or no folder Id equals param.
            throw new BusinessResultException(SmartphoneErrorCode.FolderNotFound);
        }
    }
}
