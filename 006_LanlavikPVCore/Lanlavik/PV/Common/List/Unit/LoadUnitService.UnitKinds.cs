/*
 * Lists the unit kinds that have units of one usage. One SQL query reads each kind of the Lanlavik
 * domain with its optional reference unit, and each row becomes a LookupUnitKind whose name and
 * symbol come from application resources when a resource id is set. The out BusinessResult is
 * handed to the data session and decides whether the session is completed; the list is returned
 * whatever it reports.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.List.Unit
{
    public partial class LoadUnitService
    {
        /// <summary>
        /// The kinds of unit (PV_System.UnitKind of the Lanlavik domain) that have units of the usage given, in their
        /// order, with the symbol of their reference unit (PV.UnitKind_ReferentialNumeratorUnit; empty when none is set).
        /// </summary>
        public List<LookupUnitKind> LoadUnitKinds(UnitUsageKinds unitUsage, out BusinessResult businessResult)
        {
            // Returned as is when no kind matches, so callers get an empty list, never null.
            var unitKinds = new List<LookupUnitKind>();
            businessResult = new BusinessResult();
            // Both joins are LEFT OUTER, so a kind with no reference unit still appears with null
            // symbol columns; the EXISTS keeps only kinds having at least one PV.Unit of the
            // requested usage code.
            const string sql = @"
SELECT PV_System.UnitKind.Code AS UnitKindCode,
    PV_System.UnitKind.NameResourceId AS UnitKindNameResourceId,
    PV_System.UnitKind.OrderNumber AS UnitKindOrderNumber,
    ReferenceUnit.Symbol AS ReferenceUnitSymbol,
    ReferenceUnit.SymbolResourceId AS ReferenceUnitSymbolResourceId
FROM PV_System.UnitKind
LEFT OUTER JOIN PV.UnitKind_ReferentialNumeratorUnit ON (PV.UnitKind_ReferentialNumeratorUnit.UnitKindCode = PV_System.UnitKind.Code
    AND PV.UnitKind_ReferentialNumeratorUnit.DomainId = PV_System.UnitKind.DomainId)
LEFT OUTER JOIN PV.Unit ReferenceUnit ON (ReferenceUnit.Id = PV.UnitKind_ReferentialNumeratorUnit.UnitId)
WHERE PV_System.UnitKind.DomainId = @LanlavikDomainId
    AND EXISTS (SELECT 1 FROM PV.Unit
                WHERE PV.Unit.UnitKindCode = PV_System.UnitKind.Code
                    AND PV.Unit.UnitUsageCode = @UnitUsageCode)
ORDER BY PV_System.UnitKind.OrderNumber
";
            // The cast types the null as ConnectBase so that constructor overload is chosen, as
            // the instance LoadPlotKindSurfaceUnit also passes null.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>((ConnectBase)null, businessResult))
            using (var command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // The usage enum goes in as its string form, compared with PV.Unit.UnitUsageCode.
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitUsageCode", unitUsage.StringValueOf()));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Read first because it decides below where the symbol text comes from.
                        string symbolResourceId = reader.GetStringValue("ReferenceUnitSymbolResourceId");
                        // Example: a kind with an empty symbol resource id and a null Symbol gets
                        // ReferenceUnitSymbol empty; with resource id X it gets the text of
                        // ReferenceResources.X.
                        unitKinds.Add(new LookupUnitKind
                        {
                            Kind = reader.GetStringValue("UnitKindCode").EnumValueOf<UnitKinds>(),
                            Name = ApplicationResources.Instance.GetString("ReferenceResources." + reader.GetStringValue("UnitKindNameResourceId")),
                            OrderNumber = reader.GetValue("UnitKindOrderNumber", 0),
                            ReferenceUnitSymbol = string.IsNullOrEmpty(symbolResourceId)
                                ? reader.GetStringValue("ReferenceUnitSymbol") ?? string.Empty
                                : ApplicationResources.Instance.GetString("ReferenceResources." + symbolResourceId)
                        });
                    }
                }

                // Complete runs only when the result reports success; rows already added stay in
                // the returned list either way.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return unitKinds;
        }
    }
}
