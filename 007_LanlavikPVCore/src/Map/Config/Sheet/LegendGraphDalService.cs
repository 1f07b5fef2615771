using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
	/// <summary>
	/// Classe de base pour l'accès a la base pour la gestion des MapSheetLegendGraphSettings
	/// </summary>
	public static class LegendGraphDalService
	{
    /// <summary>
    /// supprime les legendes du pivot MapSheetLegendGraphSettings en fonction de listes de Id de categories de carte
    /// </summary>
    /// <param name="connect">la connexion à la base de données</param>
    /// <param name="mapCategorySheetIds">liste d'Id de categories de carte</param>
    /// <returns>le résultat business sous forme de list d'erreur en cas d'erreur</returns>
    public static BusinessResult DeleteFromMapCategorySheets(ConnectBase connect, List<Guid> mapCategorySheetIds)
    {
      BusinessResult result = new BusinessResult();

      // The join requires the same domain on both tables, and only rows of the current domain are
      // deleted.
      string query = @"
                DELETE MSLGS FROM PV.MapSheetLegendGraphSettings MSLGS
                    INNER JOIN PV.MapSheetSettings MSS ON MSS.id = MSLGS.MapSheetSettingsId AND MSS.domainid = MSLGS.DomainId
                    WHERE MSS.MapCategorySheetId IN (Select id FROM @mapCategorySheetIds) AND MSLGS.domainid = @DomainId;";

      using (DataAccessSession<SqlDataExceptionHandler<object>> businessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
      {
        using (DataAccessCommand command = businessSession.CreateSqlCommand(query))
        {
          // The command is fresh, so clearing the parameters has no effect; it only guarantees
          // that just the two parameters below are bound.
          command.Parameters.Clear();
          command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapCategorySheetIds", mapCategorySheetIds));
          command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          command.ExecuteNonQuery();
          if (result.IsSuccess)
          {
            businessSession.Complete();
          }
        }
      }
      return result;
    }

    /// <summary>
    /// supprime les legendes du pivot MapSheetLegendGraphSettings en fonction d'une liste de Id de tiers
    /// </summary>
    /// <param name="connect">la connexion à la base de données</param>
    /// <param name="thirdIds">liste d'Id de tiers</param>
    /// <returns>le résultat business sous forme de list d'erreur en cas d'erreur</returns>
    public static BusinessResult DeleteFromThirds(ConnectBase connect, List<Guid> thirdIds)
    {
      BusinessResult result = new BusinessResult();
      // Here the domain filter is on the settings row, and the join forces the legend row into the
      // same domain.
      string query = @"DELETE g FROM PV.MapSheetLegendGraphSettings g
                                                    INNER JOIN PV.MapSheetSettings s ON s.id = g.MapSheetSettingsId AND g.domainid = s.DomainId
                                                    WHERE s.ThirdId IN (Select id FROM @thirdIds) AND s.domainid = @DomainId";

      using (DataAccessSession<SqlDataExceptionHandler<object>> businessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
      {
        // This command comes from the session.
        using (DataAccessCommand command = businessSession.CreateSqlCommand(query))
        {
          command.Parameters.Clear();
          // The parameter is named @ThirdIds while the query uses @thirdIds; SQL Server matches
          // parameter names without regard to case in the default collation.
          command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
          command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          command.ExecuteNonQuery();
          if (result.IsSuccess)
          {
            businessSession.Complete();
          }
        }
      }
      return result;
    }
	}
}
