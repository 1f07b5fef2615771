/*
 * Reads the supply kinds of the Lanlavik domain, each with its image id and a translated name, and
 * returns them as a SupplyKindCollection inside a BusinessResult. One query runs inside a
 * transaction scope whose option depends on the connection the caller passes. It uses that
 * connection or a local one, which is handed back in every case. SQL errors become violations on
 * the returned result instead of propagating.
 */
namespace Lanlavik.PV.Core.Supply
{
   using System.Data.Common;
   using System.Transactions;
   using Lanlavik.Data;
   using Lanlavik.Data.SqlClient;
   using Lanlavik.PV.Common;
   using Lanlavik.PV.Common.BusinessFilter;
   using Lanlavik.PV.Common.DalTools;
   using Lanlavik.PV.Common.Sync;
   using Lanlavik.PV.Common.Supply;
   using Lanlavik.Progiciel.Data;
   using Microsoft.Data.SqlClient;
   using Connect = Lanlavik.Progiciel.Data.Connect;

   /// <summary>
   /// Classe de services de la classe <see cref="SupplyKind"/> pour la couche DAL
   /// </summary>
   public class SupplyKindDalService
   {
      /// <summary>
      /// Charger les entités de type <see cref="SupplyKind"/>
      /// </summary>
      /// <param name="supplyKindFilter">Filtre de recherche</param>
      /// <param name="connect">Connection ouverte</param>
      /// <returns>Un résultat métier contenant la liste des entités et un tableau des violations métiers apparues lors du chargement</returns>
      public BusinessResult<SupplyKindCollection> LoadSupplyKinds(SupplyKindFilter supplyKindFilter, Connect connect)
      {
         ParameterHelper.CheckNullParameter(supplyKindFilter, "supplyKindFilter");
         SyncSqlQueryService.CheckSyncNullParameter(supplyKindFilter.FilterInfoLevels == FilterInfoLevels.Translate);

         BusinessResult<SupplyKindCollection> businessResult = new BusinessResult<SupplyKindCollection>();

         // The inner join drops any kind that has no SupplyKind_Image row in the same domain. The
         // fragment from GetResourceStringFromTarget must produce the Name column that the reader
         // loop reads by name.
         string sqlQuery = @"    SELECT PV_System.SupplyKind.Id
                                                , PV_System.SupplyKind.SupplyCategoryId
                                                , PV_System.SupplyKind.SupplyFertilizerKindId
                                                , PV_System.SupplyKind.ComponentDataUnitId
                                                , PV.SupplyKind_Image.ImageId
                                                , PV_System.SupplyKind.Code
                                                , " + SqlQueryService.GetResourceStringFromTarget() +
                                    @"    FROM PV_System.SupplyKind
                                                INNER JOIN PV.SupplyKind_Image ON (PV.SupplyKind_Image.SupplyKindId = PV_System.SupplyKind.Id
                                                                                    AND PV.SupplyKind_Image.DomainId = PV_System.SupplyKind.DomainId)
                                                WHERE PV_System.SupplyKind.DomainId = @LanlavikDomainId;";

         SupplyKindCollection supplyKinds = new SupplyKindCollection();
         // The scope option is taken from the caller's connection, so the read can join the
         // caller's work or run on its own. The scope is completed only on the success path.
         using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
         {
            Connect connectLocal = null;

            // A null connect makes GetConnectLocal supply a connection of its own, which the
            // finally block passes back to DisposeConnectLocal together with the original
            // argument.
            try
            {
               // Si aucune connection n'a été transmise on en créé une nouvelle
               connectLocal = DalHelper.GetConnectLocal(connect);

               using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery))
               {
                  // Ajout des paramètres
                  command.Parameters.Clear();
                  // The single domain parameter restricts both the kinds and their images to the
                  // Lanlavik domain, matching the join condition on DomainId.
                  command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                  using (SqlDataReader reader = command.ExecuteReader())
                  {
                     while (reader.Read())
                     {
                        SupplyKind supplyKind = new SupplyKind();

                        supplyKind.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                        supplyKind.SupplyCategoryId = SqlQueryService.GetIntFromDataReader(reader, "SupplyCategoryId");
                        // SupplyFertilizerKindId and ComponentDataUnitId are read with nullable
                        // getters; the other columns are read as non-null values.
                        supplyKind.SupplyFertilizerKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "SupplyFertilizerKindId");
                        supplyKind.ComponentDataUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ComponentDataUnitId");
                        supplyKind.ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");
                        supplyKind.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                        supplyKind.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                        supplyKinds.Add(supplyKind);
                     }
                  }
               }

               // Nothing inside the try adds violations to businessResult, so the scope completes
               // whenever the read finishes without a SqlException.
               if (businessResult.IsSuccess)
               {
                  newTransactionScope.Complete();
               }
            }
            catch (SqlException ex)
            {
               // On a SQL error the violations are written into businessResult, which is
               // returned without a value so the caller sees them.
               var sqlDataExceptionHandler = new SqlDataExceptionHandler<SupplyKind>();
               sqlDataExceptionHandler.Analyze(ex, businessResult);
               return businessResult;
            }
            finally
            {
               // Runs on both the success path and the early return after a SqlException, so the
               // connection obtained above is always handed back.
               DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
         }

         // Assigned only on the success path, after the scope has been disposed; when no rows
         // match, the value is an empty collection rather than null.
         businessResult.Value = supplyKinds;

         return businessResult;
      }
   }
}
