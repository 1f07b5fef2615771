/*
 * Saves and loads export parameters through IEDalService and queues an immediate run of an
 * export's scheduled task. LaunchExport resolves the launching third party to a user, loads that
 * user's scheduled tasks for the current domain and client, and queues the one whose TaskId equals
 * the export Id. Each step's result is merged into one BusinessResult, and any violation so far
 * skips the steps after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Core.Import;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Task;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Export
{
    [Serializable]
    public class InputBOExportService : ServiceBase, IInputBOExportService
    {
        #region Methods
        #region Service IInputBOExportService Membres

        public BusinessResult<List<ExportParameters>> Load(Common.Import.IEFilter ieFilter)
        {
            return IEDalService.LoadExportsParameters(ieFilter, null);
        }

        public BusinessResult Save(ExportParameters exportParameters)
        {
            BusinessResult bizResResult = IEDalService.SaveIESettings(exportParameters, null);
            // The planification save runs whatever the settings save returned, with an empty
            // IEFilter; its violations join the same result.
            bizResResult.Merge(IEDalService.SaveIEPlanification(exportParameters, new Common.Import.IEFilter(), null, null));

            return bizResResult;
        }

        public BusinessResult<Guid> LaunchExport(ExportParameters exportParameters)
        {
            BusinessResult<Guid> bizResult = new BusinessResult<Guid>();

            //Recuperation de l'identifiant utilisateur a partir du tierce
            BusinessResult<Guid> bizUserResult = IEDalService.GetUserIdFromThirdId(exportParameters.IESettings.LaunchingThirdId.Value, null);

            // LaunchingThirdId must hold a value, since .Value on an empty nullable throws before
            // this merge.
            bizResult.Merge(bizUserResult);
            if (!bizResult.HasViolations())
            {
                //Planification de l'export
                TaskManagerService taskManagerService = new TaskManagerService();
                BusinessResult<List<ScheduledTaskSetting>> bizScheduledTaskList = taskManagerService.LoadScheduledTaskSettings(ServiceContext.Current.DomainId, bizUserResult.Value, ServiceContext.Current.ClientId);
                bizResult.Merge(bizScheduledTaskList);

                if (!bizResult.HasViolations())
                {
                    // Matches on TaskId against the export Id; several matches are possible, and
                    // only the first is used below.
                    IEnumerable<ScheduledTaskSetting> req = from ScheduledTaskSetting ts in (List<ScheduledTaskSetting>)bizScheduledTaskList.Value where ts.TaskId == exportParameters.Id select ts;
                    if (req != null && req.Any())
                    {
                        // The inline assignment also sets Priority to Normal on the loaded setting
                        // itself, then passes Normal on.
                        AddTaskInQueueParameters taskInQueueParameters = new AddTaskInQueueParameters { DomainId = ServiceContext.Current.DomainId, LaunchingParameters = req.First().LaunchingParameters, TaskId = req.First().TaskId, Priority = (req.First().Priority = TaskPriority.Normal), Token = req.First().Token, LaunchingCommand = ".\\PV.Application.exe" };

                        BusinessResult<Guid> bizTaskResults = taskManagerService.AddTaskInQueue(taskInQueueParameters);
                        bizResult.Merge(bizTaskResults);
                        // With no matching task this line is never reached, so Value stays the
                        // default Guid and no violation is added.
                        bizResult.Value = bizTaskResults.Value;
                    }
                }
            }

            return bizResult;
        }


        #endregion
        #endregion
    }
}
