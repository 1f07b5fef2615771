/*
 * Loads map objects by id within the current domain and returns each one's id, spatial reference
 * id, WKB geometry bytes and surface area in a BusinessResult. One query runs in a new transaction
 * scope. The ids go in as a single table parameter, and the domain id comes from SqlQueryService.
 * A SqlException is analyzed into the result and leaves Value null.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess;

public partial class DataAccessDalService
{
	public static BusinessResult<List<Common.Map.PVMapObject>> LoadMapObjects(List<Guid> mapObjectIds)
	{
		// A null id list is rejected here, before any connection is opened.
		ParameterHelper.CheckNullParameter(mapObjectIds, "mapObjectIds");
		BusinessResult<List<Common.Map.PVMapObject>> businessResult = new BusinessResult<List<Common.Map.PVMapObject>>();
		// RequiresNew runs the read in its own scope, apart from any ambient transaction.
		using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
		{
			using Connect connect = new Connect();
            try
            {
                connect.Open();

                // Ids that are missing or belong to another domain are left out without error, so
                // an empty id list gives an empty list rather than null.
                const string sQuery = @"SELECT  PV.MapObject.Id                         AS PARC_IDT_GEOMETRIE,
											PV_System.SpatialReferenceSystem.SrsId  AS GEOMETRIE_SRSID,
											PV.MapObject.BellatroWKB                     AS GEOMETRIE_WKB,
											PV.MapObject.MapSurface                 AS GEOMETRIE_SURFACE 

										FROM    PV.MapObject 
										INNER JOIN PV_System.SpatialReferenceSystem ON (PV_System.SpatialReferenceSystem.Id = PV.MapObject.SpatialReferenceSystemId) 

										WHERE   PV.MapObject.Id in (SELECT Id FROM @MapObjectIds) 
										  AND   PV.MapObject.DomainId = @DomainId ";

                using (SqlCommand cmd = connect.CreateSqlCommand(sQuery))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // All ids are sent in one table-valued parameter rather than one parameter per
                    // id.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));
                    using SqlDataReader dr = cmd.ExecuteReader();
                    var list = new List<PVMapObject>();
                    while (dr.Read())
                    {
                        // The -1 passed for the surface is the fallback value given to
                        // GetDoubleFromDataReader for that column.
                        var e = new PVMapObject
                        {
                            Id = dr.GetGuidFromDataReader("PARC_IDT_GEOMETRIE"),
                            SrsId = dr.GetStringFromDataReader("GEOMETRIE_SRSID"),
                            Wkb = dr.GetSqlBytesFromDataReader("GEOMETRIE_WKB"),
                            Area = dr.GetDoubleFromDataReader("GEOMETRIE_SURFACE", -1)
                        };
                        list.Add(e);
                    }
                    businessResult.Value = list;
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<IDataReader>().Analyze(ex, businessResult);
                // Value is nulled so callers get no partial list, and the error details stay in
                // the result filled by Analyze.
                businessResult.Value = null;
                return businessResult;
            }
        }
        return businessResult;
	}
}
