/*
 * Loads botanical species rows of the Lanlavik domain, each joined to its image row, into a
 * collection wrapped in a BusinessResult, optionally narrowed to one species id. The query text
 * and its parameter list are built from the same filter test so they stay in step. The read runs
 * inside a transaction scope whose option depends on the caller's connection, on a local
 * connection obtained from DalHelper and handed back to DalHelper in the finally block. A SQL
 * exception is analyzed into the result, which is returned early with no Value; otherwise the
 * filled collection becomes the Value.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Progiciel.Data;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.List.Crop
{
  /// <summary>
  /// Classe d'accès aux données specifique à l'entité Lanlavik.PV.Common.List.Crop.BotanicalSpecies
  /// </summary>
  public class BotanicalSpeciesDalService
  {
    #region Requête de lecture des Botanical Species

    /// <summary>
    /// Méthode pour charger les BotanicalSpecies 
    /// </summary>
    /// <returns>BotanicalSpecies Collection</returns>
    public BusinessResult<BotanicalSpeciesCollection> LoadBotanicalSpecies(BotanicalSpeciesFilter botanicalSpeciesFilter, Lanlavik.Progiciel.Data.Connect connect)
    {
      // The filter must be checked before it is dereferenced on the next line.
      ParameterHelper.CheckNullParameter(botanicalSpeciesFilter, "botanicalSpeciesFilter");
      // The sync service in this document builds its filter with MinimalInfKeyAndDesc, so on that
      // path this call receives true.
      SyncSqlQueryService.CheckSyncNullParameter(botanicalSpeciesFilter.FilterInfoLevels == FilterInfoLevels.MinimalInfKeyAndDesc);

      BusinessResult<BotanicalSpeciesCollection> result = new BusinessResult<BotanicalSpeciesCollection>();
      string query;
      SqlCommand sqlCommand;
      SqlDataReader sqlDataReader;
      BotanicalSpeciesCollection resCollection = new BotanicalSpeciesCollection();
      BotanicalSpecies botanicalSpecies;

      // Starts as null so the finally block can still pass it to DisposeConnectLocal when
      // GetConnectLocal throws before assigning it.
      Connect connectLocal = null;
      // The scope option comes from the caller's connection; the sync service passes null here.
      using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        try
        {
          connectLocal = DalHelper.GetConnectLocal(connect);

          // The inner join drops any species that has no image row with the same DomainId, so such
          // species never appear in the collection.
          query = @" SELECT PV_System.BotanicalSpecies.Id
                                                , PV_System.BotanicalSpecies.UnitId
                                                , PV.BotanicalSpecies_Image.ImageId
                                                , PV_System.BotanicalSpecies.EDIBotanicalSpeciesCode
                                                , PV_System.BotanicalSpecies.Name
                                                , PV_System.BotanicalSpecies.Code
                                                , PV_System.BotanicalSpecies.SupplyKindId
                                                , PV_System.BotanicalSpecies.AttachmentKindId
                                                , PV_System.BotanicalSpecies.VegetalProductId AS DefaultVegetalProductId
                                                FROM PV_System.BotanicalSpecies
                                                INNER JOIN PV.BotanicalSpecies_Image ON (PV.BotanicalSpecies_Image.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
                                                                                            AND PV.BotanicalSpecies_Image.DomainId = PV_System.BotanicalSpecies.DomainId)
                                                WHERE PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId";

		  // The same HasValue test guards the parameter below, so the SQL never references an
		  // unbound @BotanicalSpeciesId; without an id, every species of the domain is returned.
		  if (botanicalSpeciesFilter.BotanicalSpeciesId.HasValue)
		  {
		    query += "    AND PV_System.BotanicalSpecies.Id = @BotanicalSpeciesId";
		  }

		  query += ";";

          using (sqlCommand = connectLocal.CreateSqlCommand(query))
          {
            // Species are read from the Lanlavik domain, not from the caller's domain.
            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            if (botanicalSpeciesFilter.BotanicalSpeciesId.HasValue)
              sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpeciesFilter.BotanicalSpeciesId.Value));

            using (sqlDataReader = sqlCommand.ExecuteReader())
            {
              while (sqlDataReader.Read())
              {
                botanicalSpecies = new BotanicalSpecies();
                botanicalSpecies.Id = SqlQueryService.GetIntFromDataReader(sqlDataReader, "Id");
		            botanicalSpecies.UnitId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "UnitId");
                botanicalSpecies.ImageId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "ImageId");
                botanicalSpecies.EDIBotanicalSpeciesCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "EDIBotanicalSpeciesCode");
                botanicalSpecies.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
                botanicalSpecies.Code = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");
                botanicalSpecies.SupplyKindId = SqlQueryService.GetIntFromDataReader(sqlDataReader, "SupplyKindId");
                // The integer is cast straight to the enum, so a value with no matching member
                // still yields an enum value and raises no error.
                botanicalSpecies.AttachmentKind = (AttachmentKind)SqlQueryService.GetIntFromDataReader(sqlDataReader, "AttachmentKindId");
				        // DefaultVegetalProductId is the alias given in the query to
				        // VegetalProductId and is read as a nullable small integer.
				        botanicalSpecies.CuadernoInfo = new BotanicalSpeciesCuadernoInfo
				        {
					        DefaultVegetalProductId = SqlQueryService.GetNullableSmallIntFromDataReader(sqlDataReader, "DefaultVegetalProductId")
				        };

                resCollection.Add(botanicalSpecies);
              }
            }
          }

          // Without Complete, disposing the scope rolls the transaction back; completion depends
          // only on the result still reporting success.
          if (result.IsSuccess)
            transactionScope.Complete();
        }
        catch (SqlException sqEx)
        {
          // Returning from inside the using disposes the scope without Complete, and the result
          // comes back with no Value set.
          new SqlDataExceptionHandler<BotanicalSpecies>().Analyze(sqEx, result);

          // On a SQL error the analyzed result is returned to the caller.
          return result;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }

      // Set after the scope is disposed; when no row matches, the Value is an empty collection,
      // not null.
      result.Value = resCollection;
      return result;
    }
    #endregion
  }
}
