using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Report
{
    /// <summary>Contract of the business log service (BusinessLogService): the logs of the tasks as nested report lines.</summary>
    public interface IBusinessLogService
    {
        BusinessResult<List<BusinessLog>> LoadBusinessLogs(LogKinds logKind, bool displayOnlyVisible, TaskPVKind taskPVKind);

        BusinessResult<BusinessLog> LoadBusinessLog(LogKinds logKind, Guid taskPVLogId);

        BusinessResult<List<BusinessLog>> LoadBusinessLogs(LogKinds logKind, List<Guid> taskPVLogIds);

        BusinessResult<SyntheticLogInfo> GetSyntheticLogInfo(Guid taskPVLogId);
    }
}
