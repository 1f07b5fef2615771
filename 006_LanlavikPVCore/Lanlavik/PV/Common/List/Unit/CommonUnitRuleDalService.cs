using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>Unit conversions read from the units of the domain and of the Lanlavik domain (PV.Unit).</summary>
    public static class CommonUnitRuleDalService
    {
        /// <summary>The factor to the reference unit of each unit of the usage, by unit id.</summary>
        public static Dictionary<Guid, decimal> GetUnitConversions(UnitUsageKinds unitUsageKind, ConnectBase connect, BusinessResult businessResult)
        {
            const string sql = @"
SELECT PV.Unit.Id, PV.Unit.Conversion
FROM PV.Unit
WHERE PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId)
    AND PV.Unit.UnitUsageCode = @UnitUsageCode
";
            var result = new Dictionary<Guid, decimal>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            using (var command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitUsageCode", EnumHelperPV.StringValueOf(unitUsageKind), false));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result[reader.GetGuidValue("Id")] = reader.GetValue("Conversion", 0m);
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>The value in the reference unit; null when the unit has no (or a zero) conversion or the value is null.</summary>
        public static decimal? ConvertToReferenceUnit(Guid unitId, decimal? value, Dictionary<Guid, decimal> unitConversions)
        {
            return Lanlavik.PV.Core.List.Unit.UnitHelper.ConvertToReferenceUnit(unitId, value, unitConversions);
        }

        /// <summary>The value in the unit from the reference unit; null when the unit has no (or a zero) conversion or the value is null.</summary>
        public static decimal? ConvertFromReferenceUnit(Guid unitId, decimal? value, Dictionary<Guid, decimal> unitConversions)
        {
            return Lanlavik.PV.Core.List.Unit.UnitHelper.ConvertFromReferenceUnit(unitId, value, unitConversions);
        }
    }
}
