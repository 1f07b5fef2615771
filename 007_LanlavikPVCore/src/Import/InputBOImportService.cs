/*
 * WCF service giving clients the import operations: loading parameters, saving them after a name
 * check, deleting them with their instance rights, deleting converters, variable recognition,
 * setting up role rights and launching an import as a queued task. Each method delegates to DAL,
 * rule or task services and merges their BusinessResult objects, so violations from every step
 * reach the caller. Where steps depend on each other, later ones run only when earlier ones left
 * no violations.
 */
using System;
using Lanlavik.Data;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Right.InstanceRight;
using Lanlavik.PV.Contracts.Core;
using Lanlavik.PV.Contracts.Core.Import;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Right.InstanceRight;
using Lanlavik.Progiciel.Task;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Each client session gets its own instance and its calls are handled one at a time; calls are
    /// not marshalled to a synchronization context.
    /// </summary>
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Single,
        InstanceContextMode = InstanceContextMode.PerSession,
        AddressFilterMode = AddressFilterMode.Any,
        UseSynchronizationContext = false,
        ReleaseServiceInstanceOnTransactionComplete = false)]
    [CLSCompliant(false)]
    public class InputBOImportService : ServiceBase, IInputBOImportService
    {
        /// <summary>
        /// Chargement des paramètres d'import en fonction des filtres sur le type d'import ou/et sur l'Id de l'import
        /// </summary>
        /// <param name="ieFilter"></param>
        /// <returns></returns>
        public BusinessResult<ImportParametersCollection> LoadImportsParameters(IEFilter ieFilter)
        {
            BusinessResult<ImportParametersCollection> businessResult = new BusinessResult<ImportParametersCollection>();
            // The caller's function rights are computed first and handed to the load together with
            // the filter.
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
            businessResult = new IEDalService().LoadImportsParameters(ieFilter, null, functionManager);
            return businessResult;
        }

        public BusinessResult SaveImportParameters(ImportParameters importParameters)
        {
            // The name check runs first with no connection, and the save happens only when it
            // reported no violations; the single import is wrapped in a collection because the DAL
            // saves collections.
            BusinessResult businessResult = BORuleService.CheckImportNameUnicity(importParameters, null);
            if(!businessResult.HasViolations())
            {
                businessResult.Merge(IEDalService.SaveImportsParameters(new ImportParametersCollection { importParameters }, new IEFilter(), true));
            }
            return businessResult;
        }

        public BusinessResult DeleteImportsParameters(List<Guid> ieIds, ConnectBase connect)
        {
            BusinessResult businessResult =new BusinessResult();

            BusinessResult<HashSet<Guid>> deleteTaskPVsResult = IEDalService.DeleteImportsParameters(ieIds, connect);
            businessResult.Merge(deleteTaskPVsResult);

            // Instance rights are deleted only for the ids the delete returned and only after it
            // succeeded: asking to delete three imports of which two are removed clears the rights
            // of those two.
            if (businessResult.IsSuccess && deleteTaskPVsResult.Value != null && deleteTaskPVsResult.Value.Any())
            {
                businessResult.Merge(InstanceRightDalService.DeleteInstanceRights(deleteTaskPVsResult.Value, null));
            }

            return businessResult;
        }  
        
        public BusinessResult DeleteSpecificConverter(Guid converterId, ConnectBase connect)
        {
            return IEDalService.DeleteSpecificConverter(converterId, connect);
        }

        public BusinessResult<Dictionary<string, EntityKey>> IEVariableRecognitionOrtho(List<string> names, Concept concept)
        {
            return RecognitionDalService.IEVariablesRecognitionOrtho(names, concept);
        }

        public BusinessResult<RoleInstanceRightCollection> InitializeRoleInstanceRights(ConnectBase connect)
        {
            // Non-system roles are set to 0 so a new import starts with no instance rights for
            // them, while system roles keep their initialized value.
            BusinessResult<RoleInstanceRightCollection> businessResult = RightRuleService.InitializeInstanceRight(null);

            if (businessResult.IsSuccess)
            {
                foreach (RoleInstanceRight roleInstanceRight in businessResult.Value)
                {
                    if (!roleInstanceRight.IsUserRoleSystem)
                    {
                        roleInstanceRight.InstanceRightValue = 0;
                    }
                }
            }

            return businessResult;
        }

        public BusinessResult SaveRoleInstanceRights(ImportParameters import, ConnectBase connect)
        {
            // Both saves always run; the second result is merged whatever the first one reported.
            BusinessResult businessResult = IEDalService.SaveInstanceRights(import, connect, new IEFilter());
            businessResult.Merge(IEDalService.SaveImportInstanceRights(import));            
            return businessResult;
        }

        public BusinessResult<Guid> LaunchImport(ImportParameters importParameters)
        {
            BusinessResult<Guid> businessResult = new BusinessResult<Guid>();
            // The launching third is mapped to a user, whose scheduled task settings for the
            // current domain and client are then loaded.
            var resultUserId = IEDalService.GetUserIdFromThirdId((Guid)importParameters.IESettings.LaunchingThirdId, null);
            businessResult.Merge(resultUserId);
            if (!businessResult.HasViolations())
            {
                TaskManagerService taskManager = new TaskManagerService();
                var resultPrerequisites = taskManager.LoadScheduledTaskSettings(ServiceContext.Current.DomainId, resultUserId.Value, ServiceContext.Current.ClientId);
                businessResult.Merge(resultPrerequisites);
                if (!businessResult.HasViolations())
                {
                    // Only the setting whose TaskId equals the import Id is used; when there is
                    // none, nothing is queued and Value is left unset without any violation.
                    IEnumerable<ScheduledTaskSetting> scheduledTaskList = resultPrerequisites.Value.Where(ts => ts.TaskId == importParameters.Id);
                    if (scheduledTaskList != null && scheduledTaskList.Any())
                    {
                        // The task is queued with High priority, which is also written onto the
                        // scheduled setting, and is run through the application executable with
                        // the setting's parameters and token.
                        AddTaskInQueueParameters importTaskToLaunch = new AddTaskInQueueParameters { 
                            DomainId = ServiceContext.Current.DomainId,
                            LaunchingParameters = scheduledTaskList.First().LaunchingParameters,
                            TaskId = scheduledTaskList.First().TaskId,
                            Priority = scheduledTaskList.First().Priority = TaskPriority.High,
                            Token = scheduledTaskList.First().Token,
                            LaunchingCommand = @".\PV.Application.exe"
                        };
                        var resultLaunchImport = taskManager.AddTaskInQueue(importTaskToLaunch);
                        businessResult.Merge(resultLaunchImport);
                        // Value becomes the id returned by the queue for the new task.
                        businessResult.Value = resultLaunchImport.Value;
                    }
                }
            }
            return businessResult;
        }
    }
}
