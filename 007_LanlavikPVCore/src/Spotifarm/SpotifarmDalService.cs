/*
 * Reads and writes the PV.SpotifarmAccount row kept per user and domain, and deletes such rows by
 * farm group, by third or for the current user. It also updates canola fresh-weight columns on
 * PV.FertiPlot and lists the crops allowed for biomass. Instance methods need Connect and Br set
 * first: each opens a session on that connection reporting into Br, and completes it only while Br
 * is successful, so a failed step also leaves the caller's session uncompleted. SaveBiomass is
 * static and runs on a session the caller owns.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Spotifarm;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.Progiciel.ServiceModel;
using System;
using System.Linq;
using System.Collections.Generic;
using SqlDataExceptionHandler = Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>;

namespace Lanlavik.PV.Core.Spotifarm;

public class SpotifarmDalService
{
   /// <summary>
   /// This is the connection shared with the caller's session, and it must be set before any
   /// instance method runs.
   /// </summary>
   public Progiciel.Data.Connect Connect { get; set; }

   /// <summary>
   /// This is the result shared with the caller; query errors are recorded here and decide whether
   /// each session completes.
   /// </summary>
   public Data.BusinessResult Br { get; set; }

   public Account Load()
   {
      Account account = null;

      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(Connect, Br))
      {
         string query =
            "SELECT FarmGroupId, Login, Password\r\n" +
            "FROM PV.SpotifarmAccount\r\n" +
            "WHERE UserId = @UserId AND DomainId = @DomainId;";

         using (DataAccessCommand dataCommand = session.CreateSqlCommand(query))
         {
            int domainId = SqlQueryService.GetCurrentDomainId();
            dataCommand.SetParam("@UserId", new Guid(ServiceContext.Current.UserId));
            dataCommand.SetParam("@DomainId", domainId);

            using (DataAccessReaderResult result = dataCommand.ExecuteReader())
            {
               // Only the first matching row is read, and the MERGE key in Save keeps at most one
               // row per user and domain. The method returns null when no row matches.
               if (result.Read())
               {
                  account = new Account()
                  {
                     FarmGroupId = result.GetNullableValue<Guid>("FarmGroupId"),
                     Login = result.GetStringValue("Login"),
                     Password = result.GetStringValue("Password")
                  };
               }
            }
         }

         if (Br.IsSuccess)
            session.Complete();
      }

      return account;
   }

   public void Save(Account account)
   {
      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(Connect, Br))
      {
         // HOLDLOCK keeps the key range locked through the MERGE, so two concurrent saves for the
         // same user and domain cannot both take the insert branch. An update never changes UserId
         // or DomainId.
         string query =
            "MERGE INTO PV.SpotifarmAccount WITH (HOLDLOCK) AS Dst\r\n" +
            "USING (VALUES (@UserId, @DomainId, @FarmGroupId, @Login, @Password)) AS Src (UserId, DomainId, FarmGroupId, Login, Password)\r\n" +
            "ON (Dst.DomainId = Src.DomainId AND Dst.UserId = Src.UserId)\r\n" +
               "WHEN NOT MATCHED THEN\r\n" +
               "    INSERT (UserId, DomainId, FarmGroupId, Login, Password)\r\n" +
               "    VALUES (UserId, DomainId, FarmGroupId, Login, Password)\r\n" +
               "WHEN MATCHED THEN\r\n" +
               "    UPDATE SET Login=Src.Login, Password=Src.Password, FarmGroupId=Src.FarmGroupId\r\n" +
            ";";

         using (DataAccessCommand dataCommand = session.CreateSqlCommand(query))
         {
            int domainId = SqlQueryService.GetCurrentDomainId();
            dataCommand.SetParam("@UserId", new Guid(ServiceContext.Current.UserId));
            dataCommand.SetParam("@DomainId", domainId);
            dataCommand.SetParam("@FarmGroupId", account.FarmGroupId);
            dataCommand.SetParam("@Login", account.Login);
            dataCommand.SetParam("@Password", account.Password);

            dataCommand.ExecuteNonQuery();
         }

         if (Br.IsSuccess)
            session.Complete();
      }
   }

   public void DeleteFromFarmGroups(IList<Guid> farmGroupIds)
   {
      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(Connect, Br))
      {
         string query =
            "DELETE FROM PV.SpotifarmAccount\r\n" +
            "WHERE FarmGroupId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId;";

         using (DataAccessCommand dataCommand = session.CreateSqlCommand(query))
         {
            int domainId = SqlQueryService.GetCurrentDomainId();
            // The ids go in as a table-valued parameter read through its Id column, so any number
            // of ids runs as one statement.
            dataCommand.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", farmGroupIds));
            dataCommand.SetParam("@DomainId", domainId);

            dataCommand.ExecuteNonQuery();
         }

         if (Br.IsSuccess)
            session.Complete();
      }
   }

   public void DeleteFromThirds(IList<Guid> thirdIds)
   {
      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(Connect, Br))
      {
         // Third ids are mapped to accounts through PV.Third on both UserId and DomainId. Only
         // accounts of users linked to those thirds in the current domain are removed.
         string query =
            "DELETE SFA\r\n" +
            "FROM PV.SpotiFarmAccount SFA\r\n" +
            "INNER JOIN PV.Third T ON T.UserId = SFA.UserId AND T.DomainId = SFA.DomainId\r\n" +
            "WHERE T.Id IN (SELECT Id FROM @Ids) AND T.DomainId = @DomainId;";

         using (DataAccessCommand dataCommand = session.CreateSqlCommand(query))
         {
            int domainId = SqlQueryService.GetCurrentDomainId();
            dataCommand.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", thirdIds));
            dataCommand.SetParam("@DomainId", domainId);

            dataCommand.ExecuteNonQuery();
         }

         if (Br.IsSuccess)
            session.Complete();
      }
   }

   public void DeleteUserAccount()
   {
      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(Connect, Br))
      {
         string query =
            "DELETE FROM PV.SpotifarmAccount\r\n" +
            "WHERE UserId = @UserId AND DomainId = @DomainId;";

         using (DataAccessCommand dataCommand = session.CreateSqlCommand(query))
         {
            int domainId = SqlQueryService.GetCurrentDomainId();
            dataCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new Guid(ServiceContext.Current.UserId)));
            dataCommand.SetParam("@DomainId", domainId);
            dataCommand.ExecuteNonQuery();
         }

         if (Br.IsSuccess)
            session.Complete();
      }
   }

   public static (List<Guid> SuccessIds, List<Guid> FailedIds) SaveBiomass(
      IReadOnlyCollection<PlotBiomassUpdate> plotsToUpdate,
      DataAccessSession<SqlDataExceptionHandler> session)
   {
      // Null or empty input returns two empty lists without touching the database.
      if (plotsToUpdate == null || plotsToUpdate.Count == 0)
         return (new List<Guid>(), new List<Guid>());

      List<Guid> successIds = new List<Guid>();
      List<Guid> failedIds = new List<Guid>();

      // Each plot gets its own statement on the shared session, so one plot's failure does not
      // stop the rest.
      foreach (PlotBiomassUpdate plotUpdate in plotsToUpdate)
      {
         try
         {
            // Only weights that have values are written, and a null weight leaves its stored
            // column unchanged. For example, a plot with only CanolaFreshWeightEndWinter set
            // produces SET CanolaFreshWeightEndWinter = @CanolaFreshWeightEndWinter.
            List<string> setClauses = new List<string>();

            if (plotUpdate.CanolaFreshWeightBegWinter.HasValue)
               setClauses.Add("CanolaFreshWeightBegWinter = @CanolaFreshWeightBegWinter");

            if (plotUpdate.CanolaFreshWeightEndWinter.HasValue)
               setClauses.Add("CanolaFreshWeightEndWinter = @CanolaFreshWeightEndWinter");

            // A plot with neither weight has nothing to write, so it is counted as failed without
            // running a query.
            if (setClauses.Count == 0)
            {
               failedIds.Add(plotUpdate.FertiPlotId);

               continue;
            }

            // Only the fixed column clauses are interpolated into the SQL; all values are bound as
            // parameters, and the update is limited to the current domain.
            string query = $@"
                    UPDATE PV.FertiPlot 
                    SET {string.Join(", ", setClauses)}
                    WHERE Id = @FertiPlotId AND DomainId = @DomainId";

            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
               int domainId = SqlQueryService.GetCurrentDomainId();

               cmd.SetParam("@DomainId", domainId);
               cmd.SetParam("@FertiPlotId", plotUpdate.FertiPlotId);

               if (plotUpdate.CanolaFreshWeightBegWinter.HasValue)
                  cmd.SetParam("@CanolaFreshWeightBegWinter", plotUpdate.CanolaFreshWeightBegWinter.Value);

               if (plotUpdate.CanolaFreshWeightEndWinter.HasValue)
                  cmd.SetParam("@CanolaFreshWeightEndWinter", plotUpdate.CanolaFreshWeightEndWinter.Value);

               // Success is judged by the command's own BusinessResult, not by the number of rows
               // affected.
               if (cmd.ExecuteNonQuery().BusinessResult.IsSuccess)
                  successIds.Add(plotUpdate.FertiPlotId);
               else
                  failedIds.Add(plotUpdate.FertiPlotId);
            }
         }
         catch (Exception)
         {
            // Any exception, including one raised while building or binding the command, marks
            // only this plot as failed, and the loop continues.
            failedIds.Add(plotUpdate.FertiPlotId);
         }
      }

      return (successIds, failedIds);
   }

   public List<AuthorizedCropForBiomass> LoadAuthorizedCropsForBiomass(int domainId)
   {
      List<AuthorizedCropForBiomass> authorizedCrops = new List<AuthorizedCropForBiomass>();

      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(Connect, Br))
      {
         // FertiCrop rows come from the domain given by GetLanlavikDomainId and are limited to
         // three fixed codes. The left join attaches the caller domain's Crop row when one exists,
         // so a crop with no such row still appears, with CropId read from a null column.
         string query = @"
            SELECT 
                fc.Id as FertiCropId,
                c.CropId, 
                fc.Code
            FROM pv.FertiCrop fc
            LEFT OUTER JOIN pv.Crop c ON c.FertiCropId = fc.Id AND c.DomainId = @DomainId
            WHERE fc.Code IN ('COLZFH', 'COLZH', 'COLZHYS')
                AND fc.DomainId = @LanlavikDomainId";

         using (DataAccessCommand cmd = session.CreateSqlCommand(query))
         {
            cmd.SetParam("@DomainId", domainId);
            cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

            using (DataAccessReaderResult reader = cmd.ExecuteReader())
            {
               while (reader.Read())
               {
                  AuthorizedCropForBiomass crop = new AuthorizedCropForBiomass
                  {
                     FertiCropId = reader.GetGuidValue("FertiCropId"),
                     CropId = reader.GetGuidValue("CropId"),
                     Code = reader.GetStringValue("Code"),
                  };

                  authorizedCrops.Add(crop);
               }
               // The session completes and the list is returned from inside the reader block, so
               // the reader and command are disposed on the way out.
               if (Br.IsSuccess)
                  session.Complete();

               return authorizedCrops;
            }
         }
      }
   }
}
