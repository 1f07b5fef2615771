/*
 * WCF contract for the import back-office service, allowing sessions without requiring them. Every
 * operation returns a BusinessResult, so violations reach the client inside the reply rather than
 * as faults.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right.InstanceRight;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Contracts.Core.Import
{
    //On ne prend pas les versions MWC (Modèle Web Client) pour ne pas avoir de problèmes lors de l'import des référentiels liants par WCQ (WCF Optimisé)
    [ServiceContract(SessionMode = SessionMode.Allowed, Namespace = ServiceNamespaces.BusinessProcesses + "/PVImportFolder/ImportPVService", Name = "IInputBOImportService")]
    public interface IInputBOImportService
    {
        /// <summary>
        /// Chargement des paramètres d'import en fonction des filtres sur le type d'import ou/et sur l'Id de l'import
        /// </summary>
        /// <param name="ieFilter"></param>
        /// <returns></returns>
        [OperationContract]
        BusinessResult<ImportParametersCollection> LoadImportsParameters(IEFilter ieFilter);

        [OperationContract]
        BusinessResult SaveImportParameters(ImportParameters importParameters);

        [OperationContract]
        BusinessResult DeleteImportsParameters(List<Guid> ieIds, ConnectBase connect);

        [OperationContract]
        BusinessResult DeleteSpecificConverter(Guid converterId, ConnectBase connect);

        [OperationContract]
        BusinessResult<Dictionary<string, EntityKey>> IEVariableRecognitionOrtho(List<string> names, Concept concept);

        /// <summary>
        /// The null default applies only to C# callers using this interface; the implementation
        /// does not forward connect.
        /// </summary>
        [OperationContract]
        BusinessResult<RoleInstanceRightCollection> InitializeRoleInstanceRights(ConnectBase connect = null);

        [OperationContract]
        BusinessResult SaveRoleInstanceRights(ImportParameters import, ConnectBase connect);

        /// <summary>
        /// The Guid returned identifies the queued task when a matching scheduled task exists.
        /// </summary>
        [OperationContract]
        BusinessResult<Guid> LaunchImport(ImportParameters importParameters);
    }
}
