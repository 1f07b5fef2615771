/*
 * Handles SQL exceptions raised by harvest-year data access through the generic handler, adding no
 * members of its own.
 */
namespace Lanlavik.PV.Core.List.HarvestYear
{
	public class SqlDataExceptionHandlerHarvestYear : Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<Lanlavik.PV.Common.List.HarvestYear.HarvestYear>
	{
	}
}
