/*
 * Declares the operations for partner platform IE orders. They check data for a filter, domain and
 * IE id, create or fetch the task instance of an order, resolve variable names to ids and check
 * the database state. Every result is a BusinessResult, and datasetLabel defaults to an empty
 * string.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Platform;
using Lanlavik.PV.Common.Task;

namespace Lanlavik.PV.Common.Contracts.Platform
{
    /// <summary>Contract of the partner platform order checks (PlatformRuleService).</summary>
    public interface IPlatformRuleService
    {
        bool CheckData(IEDataFilter dataFilter, int domainId, Guid iEId);

        BusinessResult<TaskPVInstance> CreateTaskPVInstance(PlatformIEOrderParameters param);

        BusinessResult<Dictionary<string, Guid>> GetVariableIds(List<string> variables);

        BusinessResult<TaskPVInstance> GetIETaskPVInstance(PlatformIEOrderParameters param, string datasetLabel = "");

        BusinessResult IsDatabaseStateOk();
    }
}
