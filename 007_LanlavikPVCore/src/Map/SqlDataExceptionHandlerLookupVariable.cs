/*
 * Specialises SqlDataExceptionHandler for LookupVariable entities and adds no members of its own.
 */
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using System.Transactions;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map
{
    public class SqlDataExceptionHandlerLookupVariable : SqlDataExceptionHandler<LookupVariable>
    {
    }
}
