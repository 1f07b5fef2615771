/*
 * Static helpers shared by the mobile synchronization services. ManageRights loads the smartphone
 * profile's function rights and throws BadRequestException when function "158" is missing or has
 * no right, or when function "99" has no right. ManageStatus turns the database status for a
 * version into a flag or a thrown error. DeleteData hands deletion of a sync stream to
 * SyncDeviceHistoryService. The helpers hold no state, so they can be called in any order.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    ///     Helper for the mobile synchronization services.
    /// </summary>
    public static class MobileSyncServiceHelper
    {
        /// <summary>
        ///     gère les exceptions.
        /// </summary>
        public static void ManageServiceException()
        {
            // Always throws; the exception carries no message code.
            throw new BusinessResultException((string)null);
        }

        /// <summary>
        ///     gère les droits.
        /// </summary>
        /// <returns>FunctionManager.</returns>
        public static FunctionManager ManageRights()
        {
            var br = new BusinessResult();
            var functionManagerProg =
                ComputeRightDalService.GetFunctions(null, br, true); //Droits du profil smartphone
            MobileServiceExt.CheckBr(br);
            // Access is refused when function "158" is absent or its right type is None.
            if (functionManagerProg.GetFunction("158") == null ||
                functionManagerProg.GetFunction("158") != null &&
                functionManagerProg.GetFunction("158").RightType == RightType.None)
            {
                //Pas de droit d'accés
                throw new BadRequestException(SmartphoneErrorCode.SyncUnauthorized);
            }

            if (FunctionManagerServerHelper.IsRightTypeNone(functionManagerProg,
                "99"))
            {
                throw new BadRequestException(SmartphoneErrorCode.IntervUnauthorized);
            }

            return functionManagerProg;
        }

        /// <summary>
        ///     gère les status.
        /// </summary>
        /// <returns>bool isNewVersion.</returns>
        public static bool ManageStatus(string dbVersion)
        {
            bool isNewVersion;
            // The status comes from comparing the deployed application information with dbVersion.
            // New returns true and Old returns false. Both OldRule statuses throw
            // FolderNotGoodVersion, OverVersion throws FolderOverVersion, and any other status
            // throws NotImplementedException.
            switch (Progiciel.Data.Domain.DomainSqlHelper.GetDomainStatus(
                ConfigurationDeployment.ApplicationInformations, dbVersion))
            {
                case Progiciel.Data.Domain.DatabaseStatus.New:
                    isNewVersion = true;
                    break;
                case Progiciel.Data.Domain.DatabaseStatus.OldRuleUpdated:
                case Progiciel.Data.Domain.DatabaseStatus.OldRuleNotUpdated:
                    throw new BusinessResultException(SmartphoneErrorCode.FolderNotGoodVersion);
                case Progiciel.Data.Domain.DatabaseStatus.Old:
                    isNewVersion = false;
                    break;
                case Progiciel.Data.Domain.DatabaseStatus.OverVersion:
                    throw new BusinessResultException(SmartphoneErrorCode.FolderOverVersion);
                default:
                    throw new NotImplementedException();
            }

            return isNewVersion;
        }


        /// <summary>
        /// Returns the BusinessResult from the stream deletion unchanged, so the caller must check
        /// it.
        /// </summary>
        public static BusinessResult DeleteData(Guid taskPVInstanceId)
        {
            var pv = new SyncDeviceHistoryService();
            return pv.DeleteSmartSyncStream(taskPVInstanceId);
        }
    }
}
