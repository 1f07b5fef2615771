using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// Contract of the task service (TaskPVManagerService): the task log ("tableau de suivi") and its technical,
    /// business and synthetic entries.
    /// </summary>
    public interface ITaskPVManagerService
    {
        void AddTaskPVLog(Guid taskPVInstanceId, Guid taskPVLogId, DateTime dateLog, out BusinessResult businessResult);

        void AddTaskPVTechnicalLogging(List<TaskPVTechnicalLogging> technicalInfos, out BusinessResult businessResult);

        void SaveTaskPVBusinessLoggings(List<TaskPVBusinessLogging> businessInfos, out BusinessResult businessResult);

        BusinessResult SaveTaskPVBusinessSyntheticLoggings(TaskPVBusinessSyntheticLoggingCollection businessSyntheticInfos);

        BusinessResult<TaskPVTechnicalLoggingCollection> LoadTaskPVTechnicalLogs(Guid taskPVLogId);

        BusinessResult<List<TaskPVBusinessLogging>> LoadTaskPVBusinessLogs(Guid taskPVLogId, ConnectBase connect = null);

        BusinessResult<TaskPV> GetTaskPV(Guid taskPVId);
    }
}
