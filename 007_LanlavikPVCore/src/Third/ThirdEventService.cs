/*
 * Adds ThirdEvent rows inside a session opened here, giving ThirdEventDalService that session's
 * connection and a fresh BusinessResult, which is returned to the caller.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third;

public class ThirdEventService : ServiceBase, IThirdEventService, IServiceBase
{
	public BusinessResult AddThirdEvents(List<ThirdEvent> thirdEvents)
	{
		BusinessResult br = new BusinessResult();
		using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
		{
			new ThirdEventDalService
			{
				Connect = dataAccessSession.Connection,
				Br = br
			}.Add(thirdEvents);
			// Complete is called only when the add left the result successful.
			if (br.IsSuccess)
			{
				dataAccessSession.Complete();
			}
		}
		return br;
	}
}
