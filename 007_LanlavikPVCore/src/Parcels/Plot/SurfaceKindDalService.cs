/*
 * Loads the surface kinds of the current domain into a SurfaceKindCollection wrapped in a
 * BusinessResult, using one SQL query that unions ZNT kinds, joined through a visibility table,
 * with SPE kinds. A transaction scope and a local connection are set up from the optional caller
 * Connect, and the connection is released in the finally block. Each row is mapped to a
 * SurfaceKind, and a code of MAP forces the ZNT kind. A SqlException becomes violations on the
 * result, which is returned without a Value.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Accès aux données des types de surfaces
    /// Dal = Data access layer
    /// </summary>
    public class SurfaceKindDalService
    {
        /// <summary>
        /// Renvoit une collection de type <see cref="SurfaceKind"/> en fonction des filtres passés en paramètre
        /// </summary>
        /// <param name="surfaceKindFilter">Filtre sur le type des surfaces</param>
        /// <param name="connect">Objet de connexion externe, nul si connexion intrne </param>
        /// <returns>Collection de type <see cref="SurfaceKind"/></returns>
        public BusinessResult<SurfaceKindCollection> LoadSurfaceKinds(SurfaceKindFilter surfaceKindFilter, Connect connect = null)
        {
            // The surface kind filter must not be null, because its FilterInfoLevels is read on
            // the next line.
            ParameterHelper.CheckNullParameter(surfaceKindFilter, "surfaceKindFilter");
            // Passes whether the filter is at the sync level to the sync check; the query below
            // depends only on the domain parameter.
            Common.Sync.SyncSqlQueryService.CheckSyncNullParameter(surfaceKindFilter.FilterInfoLevels == FilterInfoLevels.SyncFilter);

            // The result starts with no violations, so the IsSuccess test before Complete passes
            // on the normal path.
            BusinessResult<SurfaceKindCollection> businessResult = new BusinessResult<SurfaceKindCollection>();

            string sqlQuery;
            SqlCommand command;
            SqlDataReader dataReader;
            SurfaceKindCollection surfaceKindCollection = new SurfaceKindCollection();
            SurfaceKind surfaceKind;
            Connect connectLocal = null;


            // The scope option comes from whether a caller Connect was given. Leaving the scope
            // without Complete, as the SqlException path does, rolls back instead of committing.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Récupération du connect:
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // Récupération de la requête SQL
                    sqlQuery = @"SELECT 
                                            PV.ZNTKindVisibility.ZNTKindId as Id, 
                                            PV.ZNTKind.Name as Name,
                                            PV.ZNTKind.Abbreviation as ShortName,
                                            PV.ZNTKind.Code as Code,
                                            @ZNT as SurfaceKind,
                                            PV.ZNTKindVisibility.ZNTKindOrder as SurfaceOrder
                                        FROM PV.ZNTKindVisibility
                                        INNER JOIN PV.ZNTKind ON (PV.ZNTKind.Id = PV.ZNTKindVisibility.ZNTKindId)
                                        WHERE PV.ZNTKindVisibility.DomainId = @LanlavikDomainId 
                                    UNION
                                        SELECT 
                                            PV_System.SPEKind.Id as Id, 
                                            " + SqlQueryService.GetResourceString() + @" , 
                                            " + SqlQueryService.GetResourceString("ShortNameResourceId", "ShortName") + @" , 
                                            PV_System.SPEKind.Code as Code,
                                            @SPE as SurfaceKind ,
                                            PV_System.SPEKind.SPEKindOrder as SurfaceOrder
                                            FROM PV_System.SPEKind
                                            WHERE PV_System.SPEKind.DomainId = @LanlavikDomainId
                                    ORDER BY SurfaceKind, SurfaceOrder";

                    // Surfaces de type ZNT ou MAP
                    sqlQuery = sqlQuery.Replace("@ZNT", EnumHelperPV.StringValuesOf<SurfaceKinds>(SurfaceKinds.MAP, true));

                    // Surfaces de type SPE
                    sqlQuery = sqlQuery.Replace("@SPE", EnumHelperPV.StringValuesOf<SurfaceKinds>(SurfaceKinds.SPE, true));

                    // Recupération de la commande Sql
                    using (command = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        // Vidage des paramètres
                        command.Parameters.Clear();

                        // Récupération des paramètres
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // Exécution de la requête
                        using (dataReader = command.ExecuteReader())
                        {
                            // Exploitation des données
                            while (dataReader.Read())
                            {
                                // Création d'un objet de type SurfaceKind
                                surfaceKind = new SurfaceKind();

                                //surfaceKind
                                surfaceKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                // Name and ShortName come from different expressions in each union
                                // branch: plain columns for ZNT, resource lookups built by
                                // GetResourceString for SPE.
                                surfaceKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                surfaceKind.ShortName = SqlQueryService.GetStringFromDataReader(dataReader, "ShortName");
                                surfaceKind.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");

                                // The Code string is converted to SPEKindCode so that MAP can be
                                // detected whichever union branch produced the row.
                                SPEKindCode specialSurfaceKindCode = EnumHelperPV.EnumValueOf<SPEKindCode>(surfaceKind.Code);
                                if (specialSurfaceKindCode == SPEKindCode.MAP)
                                {// MAP => ZNT !
                                    // ZNT rows carry the MAP string in their SurfaceKind column,
                                    // because of the "@ZNT" substitution. So a ZNT row parses to
                                    // MAP unless its code is MAP, which gives ZNT. For example, a
                                    // ZNT row with code MAP ends up as ZNT.
                                    surfaceKind.SurfaceKinds = SurfaceKinds.ZNT;
                                }
                                else
                                {
                                    // For SPE rows, the SurfaceKind column holds the SPE string
                                    // inserted into the query text, so this yields SPE.
                                    surfaceKind.SurfaceKinds = EnumHelperPV.EnumValueOf<SurfaceKinds>(SqlQueryService.GetStringFromDataReader(dataReader, "SurfaceKind"));
                                }

                                // Rows are added in query order, sorted by the substituted
                                // SurfaceKind string and then by SurfaceOrder.
                                surfaceKindCollection.Add(surfaceKind);


                            }
                        }
                    }

                    // Complete the transaction scope
                    if (businessResult.IsSuccess) transactionScope.Complete();
                }
                catch (SqlException sqlException)
                {
                    // SQL errors are turned into violations on businessResult, which is returned
                    // to the caller.
                    SqlDataExceptionHandler<SurfaceKind> surfaceKindSqlDataExceptionHandler = new SqlDataExceptionHandler<SurfaceKind>();
                    // Analyze records the SQL error as violations on businessResult instead of
                    // rethrowing it.
                    surfaceKindSqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    // The early return skips setting Value, so the caller gets violations and no
                    // collection. The finally block still disposes the local connection.
                    return businessResult;
                }
                finally
                {
                    // Fermeture du connect
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // Value is set only on the path without a SqlException, after the scope has been
            // disposed. An empty query result gives an empty collection, not null.
            businessResult.Value = surfaceKindCollection;

            return businessResult;
        }
    }
}
