/*
 * Inserts and deletes PV.ThirdEvent rows for the current domain id through the Connect and Br
 * properties, which must be set before either method is called. Add sends the events as three list
 * parameters in one MERGE on the given connection. Delete runs inside its own session and
 * completes it only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third;

public class ThirdEventDalService
{
	public ConnectBase Connect { get; set; }
	public BusinessResult Br { get; set; }

	public void Add(IList<ThirdEvent> thirdEvents)
	{
		// An empty list returns before any SQL is sent.
		if (thirdEvents.Count == 0)
		{
			return;
		}
		// The three lists are built from the same sequence, so their rows line up by the N join.
		// The MERGE only inserts events whose domain, third id and date are not already stored, so
		// an existing row keeps its kind.
		SqlQueryService.ExecuteNonQuery(@"
MERGE INTO PV.ThirdEvent Dst
USING (
    SELECT ThirdIds.Value1 AS ThirdId, Dates.Value1 AS Date, @DomainId AS DomainId, ThirdEventKindIds.Value1 AS ThirdEventKindId
    FROM @ThirdsIds ThirdIds
        INNER JOIN @Dates Dates ON ThirdIds.N = Dates.N
        INNER JOIN @ThirdEventKindIds ThirdEventKindIds ON ThirdIds.N = ThirdEventKindIds.N) Src
ON Src.DomainId = Dst.DomainId AND Src.ThirdId = Dst.ThirdId AND Src.Date = Dst.Date
WHEN NOT MATCHED THEN INSERT (ThirdId, Date, DomainId, ThirdEventKindId) VALUES (Src.ThirdId, Src.Date, Src.DomainId, Src.ThirdEventKindId)
;", Connect, Br, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateNListParameter("@ThirdsIds", thirdEvents.Select(item => item.ThirdId).ToList()),
			SqlQueryService.CreateNListParameter("@Dates", thirdEvents.Select(item => item.Date).ToList()),
			SqlQueryService.CreateNListParameter("@ThirdEventKindIds", thirdEvents.Select(item => (int)item.Kind).ToList()));
	}

	public void Delete(List<Guid> thirdIds)
	{
		using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
		{
			using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(@"
DELETE FROM PV.ThirdEvent
WHERE ThirdId IN (SELECT Id FROM @ThirdId) AND DomainId = @DomainId
"))
			{
				// Only rows under the current domain are deleted, so matching ids stored under
				// another domain stay.
				int currentDomainId = SqlQueryService.GetCurrentDomainId();
				dataAccessCommand.ClearParams();
				dataAccessCommand.Parameters.Add(SqlQueryService.CreateTableParameter("@ThirdId", thirdIds));
				dataAccessCommand.SetParam("@DomainId", currentDomainId);
				dataAccessCommand.ExecuteNonQuery();
			}
			if (Br.IsSuccess)
			{
				dataAccessSession.Complete();
			}
		}
	}
}
