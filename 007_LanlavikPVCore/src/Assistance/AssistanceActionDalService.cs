/*
 * Loads and edits the data behind an assistance screen for actions. Load builds one composite
 * result: the current user's names, the first farm group by name, and the action threshold
 * settings at Lanlavik and current-domain level. The other public methods each do one task: rename
 * the current user or a farm group, change a scale threshold or the domain's action settings, list
 * actions whose plots sit in another harvest year, and purge phyto usages in batches of 1000 while
 * counting the rows involved. Each database step opens its own DataAccessSession tied to a
 * BusinessResult and commits it only when that result shows no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.Progiciel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.PV.Common.Entities;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.Assistance
{
	/// <summary>
	/// Service assurant les fonctions de base de chargement, modification et suppression des Actions.
	/// </summary>
	public class AssistanceActionDalService
	{
        /// <summary>
        /// Captured once when the service is built, so the user id that LoadCurrentUser and
        /// UpdateUser use is the one current at construction, not at call time.
        /// </summary>
        readonly ServiceContext _currentServiceContext = ServiceContext.Current;

		/// <summary>
		/// Every loader writes its errors into the same result, data. A failure in an early loader
		/// makes IsSuccess false for the later ones too, so their sessions are then not completed.
		/// </summary>
		public BusinessResult<AssistanceActionData> Load()
		{
            var data = new BusinessResult<AssistanceActionData> { Value = new AssistanceActionData() };    
            // Only initialised here so callers get an empty list;
            // ListActionWithPlotsOnOtherHarvestYear is the method that builds such lists.
            data.Value.ActionPlotHarvestYearMismatch.ActionsOnError = new List<ActionOnError>();
            // Current-user and farm-group lookups run in separate sessions, each filtered on the
            // current domain id.
            data.Value.RenameUser = LoadCurrentUser(data);
            data.Value.RenameFarmGroup = LoadFirstFarmGroup(data);
		    data.Value.DeletePhytoUse = new DeletePhytoUse();
		    // Lanlavik-level and current-domain settings are read in separate sessions into the
		    // same object; each call fills only its own set of fields and leaves them null when no
		    // row exists.
		    LoadActionDomainSettings(true, data.Value.UpdateActionThreshold, data); 
			LoadActionDomainSettings(false, data.Value.UpdateActionThreshold, data); 
		    
            return data;
	    }

        /// <summary>
        /// Reads the name and login of the context's user within the current domain. When no row
        /// matches, the returned RenameUser keeps its constructed values.
        /// </summary>
        private RenameUser LoadCurrentUser(BusinessResult br)
        {
            var data = new RenameUser();

            using (var serviceSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                const string commandText = @"
SELECT
    FirstName,
    LastName,
    Login
FROM PV.Users
WHERE Id = @UserId
AND DomainId = @DomainId;";

                using(var command = serviceSession.CreateSqlCommand(commandText))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    // new Guid(string) throws a FormatException if the context's UserId is not a
                    // Guid string, before any query runs.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new Guid(_currentServiceContext.UserId)));
                    using (var reader = command.ExecuteReader())
                    {
                        // Id and DomainId together match at most one user here, so a single Read
                        // is enough.
                        if (reader.Read())
                        {
                            data.CurrentUserFirstName = reader.GetStringValue("FirstName");
                            data.CurrentUserLastName = reader.GetStringValue("LastName");
                            data.CurrentLogin = reader.GetStringValue("Login");
                        }
                    }
                }
                // Commits only when no error has been recorded so far in the shared result,
                // including errors from earlier loaders.
                if (br.IsSuccess)
                {
                    serviceSession.Complete();
                }
            }
            return data;
        }

        /// <summary>
        /// Picks the farm group whose name sorts first in the current domain. Only its Id is kept;
        /// with no group, CurrentFarmGroupId stays as constructed.
        /// </summary>
        private static RenameFarmGroup LoadFirstFarmGroup(BusinessResult br)
        {
            var data = new RenameFarmGroup();

            using (var serviceSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                const string commandText = @"
SELECT Id
FROM PV.FarmGroup
WHERE DomainId = @DomainId
ORDER BY Name;";

                using (var command = serviceSession.CreateSqlCommand(commandText))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read, so ORDER BY Name decides which group is
                        // returned; for example, of "Beta" and "Alpha", "Alpha" is taken.
                        if (reader.Read())
                        {
                            data.CurrentFarmGroupId = reader.GetGuidValue("Id");
                        }
                    }
                }
                if (br.IsSuccess)
                {
                    serviceSession.Complete();
                }
            }
            return data;
        }

        /// <summary>
        /// Reads one ActionDomainSettings row, either for the Lanlavik domain or for the current
        /// domain, and fills the matching three fields of data. Database NULLs stay null because of
        /// GetNullableValue.
        /// </summary>
        private static void LoadActionDomainSettings(bool isLanlavikDomain, UpdateActionThreshold data, BusinessResult br)
        {
            using (var serviceSession = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                const string commandText = @"
SELECT
    PlotCountThreshold,
    ProdFactorCountThreshold,
    TotalSizeThreshold
FROM PV.ActionDomainSettings
WHERE DomainId = @DomainId;";
                
                using (DataAccessCommand command = serviceSession.CreateSqlCommand(commandText))
                {
                    // The flag picks both the domain id queried here and, further down, which set
                    // of fields receives the values.
                    if (isLanlavikDomain)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetLanlavikDomainId()));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (isLanlavikDomain)
                            {
                                data.LanlavikPlotCount = reader.GetNullableValue<int>("PlotCountThreshold");
                                data.LanlavikProdFactCount = reader.GetNullableValue<int>("ProdFactorCountThreshold");
                                data.LanlavikTotalSize = reader.GetNullableValue<int>("TotalSizeThreshold");
                            }
                            else
                            {
                                data.CurrentDomainPlotCount = reader.GetNullableValue<int>("PlotCountThreshold");
                                data.CurrentDomainProdFactCount = reader.GetNullableValue<int>("ProdFactorCountThreshold");
                                data.CurrentDomainTotalSize = reader.GetNullableValue<int>("TotalSizeThreshold");
                            }
                        }
                    }
                }
                // The session only reads, but it is still completed only on success, like the
                // other loaders.
                if (br.IsSuccess)
                {
                    serviceSession.Complete();
                }
            }
        }

        // ====================================== Update User ========================================//
        /// <summary>
        /// Mise à jour du nom de l'utilisateur courant pour le domaine courant.
        /// </summary>
        public BusinessResult UpdateUser(RenameUser data)
        {
            // Each guard runs before any session opens, so a missing login or name part fails
            // before the database is touched.
            ParameterHelper.CheckNullParameter(data, "data");
            ParameterHelper.CheckNullParameter(data.NewLogin, "NewLogin");
            ParameterHelper.CheckNullParameter(data.NewUserFirstName, "NewUserFirstName");
            ParameterHelper.CheckNullParameter(data.NewUserLastName, "NewUserLastName");

            var br = new BusinessResult();
            using (var sa = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                const string commandText = @"
UPDATE PV.Users
SET
    Login = @Login,
    FirstName = @FirstName,
    LastName = @LastName
WHERE DomainId = @DomainId
AND Id = @UserId;";

                using (DataAccessCommand command = sa.CreateSqlCommand(commandText))
                {
                    try
                    {
                        // The command is new, so clearing is harmless; it keeps SetParam from
                        // adding to leftover parameters.
                        command.Parameters.Clear();
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@UserId", new Guid(_currentServiceContext.UserId));
                        command.SetParam("@Login", data.NewLogin);
                        command.SetParam("@FirstName", data.NewUserFirstName);
                        command.SetParam("@LastName", data.NewUserLastName);
                        // The affected-row count is ignored. If no user matches the id and domain,
                        // nothing changes and br records no violation.
                        command.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // The SQL error becomes violations in br instead of propagating, which
                        // then blocks Complete below.
                        new SqlDataExceptionHandler<object>().Analyze(ex, br);
                    }
                    if (!br.HasViolations())
                    {
                        sa.Complete();
                    }
                }
            }
            return br;
        }

        // =================== Update FarmGroup or Farm ======================== // 
        /// <summary>
        /// Mise à jour du nom  d'un FarmGroup ou nom d'Exploitation du FarmGroup si le FarmGroup
        /// possède qu'une et une seule Exploitation.
        /// </summary>
        public static BusinessResult UpdateFarmGroup(RenameFarmGroup data)
        {
            // Renames a farm group through one of its farms. The group's farms are read first,
            // then one farm is loaded, given the new group name on its description and saved
            // through the farm DAL.
            ParameterHelper.CheckNullParameter(data, "data");
            ParameterHelper.CheckNullParameter(data.CurrentFarmGroupId, "CurrentFarmGroupId");
            ParameterHelper.CheckNullParameter(data.NewFarmGroupName, "NewFarmGroupName");

            BusinessResult br = new BusinessResult();

            // Stays Guid.Empty when the group has no farm in the current domain. The later load
            // then finds no farm in the normal case, and the method returns br without writing
            // anything.
            var farmId = Guid.Empty;
            int nbFarm = 0;
            using (var sa = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                const string commandText = @"
SELECT FarmId
FROM PV.Farm
WHERE DomainId = @DomainId
AND FarmGroupId = @FarmGroupId;";

                using (var command = sa.CreateSqlCommand(commandText))
                {
                    command.Parameters.Clear();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@FarmGroupId", data.CurrentFarmGroupId);
                    using (var reader = command.ExecuteReader())
                    {
                        // Counts every farm of the group but keeps only the last Id read. With
                        // three farms, nbFarm is 3 and farmId is the last row returned.
                        while (reader.Read())
                        {
                            farmId = reader.GetGuidValue("FarmId");
                            nbFarm += 1;
                        }
                    }
                }

                // This session only reads the farm list; the write happens later in UpdateFarm's
                // own session.
                if (br.IsSuccess)
                {
                    sa.Complete();
                }
            }

            // Loading uses the same br, so a load error stops the update through HasViolations.
            var farm = GetFarm(farmId, br);
            if (br.HasViolations() || farm == null)
                return br;

            // The new group name is carried on the farm's description, so UpdateFarms receives the
            // rename as part of the farm.
            farm.Description.FarmGroupName = data.NewFarmGroupName;

            // With exactly one farm, the farm's own third-party name is renamed as well; with two
            // or more farms, only the group name changes.
            if (nbFarm == 1)
                farm.ThirdDescription.Name = data.NewFarmGroupName;

            return UpdateFarm(farm);
        }

        private static Farm GetFarm(Guid farmId, BusinessResult br)
        {
            // LoadingLevel.Load with the Localisation info level fills the farm's description and
            // third-party description that UpdateFarmGroup edits.
            var filter = new FarmFilter
            {
                LoadingLevel = LoadingLevel.Load,
                FarmId = farmId,
                FarmInfoLevels = FarmInfoLevels.Localisation
            };

            var lst = FarmDalService.LoadFarms(filter, br);
            // Returns null when no farm matches, which UpdateFarmGroup treats as nothing to
            // update.
            return lst.FirstOrDefault();

        }

        private static BusinessResult UpdateFarm(Farm farm)
        {
            // This result is replaced by UpdateFarms' result, so the method returns what the farm
            // save reported.
            var br = new BusinessResult();
            var filter = new FarmFilter
            {
                FarmId = farm.Id,
                FarmInfoLevels = FarmInfoLevels.Localisation
            };
            using (var sa = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var dalService = new FarmDalService();
                var farms = new FarmCollection { farm };
                // Passing the session's connection makes the farm update run inside this session,
                // so it is committed only when the save succeeds.
                br = dalService.UpdateFarms(farms, filter, sa.Connection);
                if (br.IsSuccess)
                {
                    sa.Complete();
                }
            }
            return br;
        }

		/// <summary>
		/// Mise à jour du seuil d'échelle
		/// </summary>
        public static BusinessResult UpdateThreshold(UpdateThreshold data)
		{
            // NewDomainThreshold must be set because its Value is used in the block computation
            // below.
            ParameterHelper.CheckNullParameter(data, "data");
            ParameterHelper.CheckNullParameter(data.ThresholdConcept, "ThresholdConcept");
            ParameterHelper.CheckNullParameter(data.NewDomainThreshold, "NewDomainThreshold");

            BusinessResult br = new BusinessResult();
            ConfigurationType configType = DeploymentMode.ConfigType;
            // The true flag loads the threshold at current-domain level; the else branch below
            // loads it with false, at Lanlavik level. Load errors go into br before the write
            // session opens.
            Common.Threshold.Threshold current = ThresholdDalService.LoadThresholds(data.ThresholdConcept,
                                                                                     configType,
                                                                                     true, null, br).FirstOrDefault();
            // Defaults give a plain threshold: BlockValue 1 and no counting unit.
            int blockValue = 1;
            int currentValue = 0;
            string commandText;
            // An existing domain row is updated in place and keeps its counting unit, taken from
            // its BlockValue and Value.
            if (current != null)
            {
                commandText = @"
UPDATE PV.Threshold 
SET
    Value = @Value, 
    BlockValue = @BlockValue
WHERE ThresholdConceptId = @ThresholdConceptId
AND ConfigurationTypeId = @ConfigurationTypeId
AND DomainId = @DomainId
";
                blockValue = current.BlockValue;
                currentValue = current.Value;
            }
            else
            {
                commandText = @"
INSERT INTO PV.Threshold (Id, ThresholdConceptId, DomainId, ConfigurationTypeId, Value, BlockValue)
VALUES (@Id, @ThresholdConceptId, @DomainId, @ConfigurationTypeId, @Value, @BlockValue)";

                //assistanceThreshold existe pas au niveau du domaine mail il existe au niveau 
                //du domaine lanlavik => prendre les caracs unite de comptage de ce dernier
                var lanlavikThreshold = ThresholdDalService.LoadThresholds(data.ThresholdConcept, configType, false, null, br).FirstOrDefault();
                // With no Lanlavik row either, the defaults stay and the new value is stored as a
                // plain threshold.
                if (lanlavikThreshold != null) 
                {
                    blockValue = lanlavikThreshold.BlockValue;
                    currentValue = lanlavikThreshold.Value;
                }
            }
            // -------- Execution de la modification ----------
            using (var sa = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (DataAccessCommand command = sa.CreateSqlCommand(commandText))
                {
                    try
                    {
                        command.Parameters.Clear();
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // An INSERT needs a fresh row Id; an UPDATE matches on concept,
                        // configuration type and domain instead.
                        if(current == null)
                            command.SetParam("@Id", Guid.NewGuid());
                        // blockValue stays 1 and currentValue stays 0 when neither the domain nor
                        // the Lanlavik threshold exists, so the division above is only reached with
                        // a unit taken from a loaded row.
                        if (blockValue > 1)
                        {
                            // With a block unit, Value holds the unit and BlockValue the number of
                            // units. For example, Value 50, BlockValue 4 and a new threshold of
                            // 230 give 230 / 50 = 4.6, stored as 50 and 5.
                            command.SetParam("@Value", currentValue);
                            command.SetParam("@BlockValue", (int)Math.Round(Lanlavik.Math.RoundKind.Round, ((double)data.NewDomainThreshold.Value) / currentValue, 0));                            
                        }
                        else
                        {
                            // Without a block unit, the new threshold is stored directly as Value
                            // with BlockValue 1.
                            command.SetParam("@Value", data.NewDomainThreshold);
                            command.SetParam("@BlockValue", 1);
                        }
                        // The concept and the configuration type from DeploymentMode are stored as
                        // their integer codes, for both the INSERT and the UPDATE.
                        command.SetParam("@ThresholdConceptId", (int) data.ThresholdConcept.Value);
                        command.SetParam("@ConfigurationTypeId", (int) configType);
                        command.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(ex, br);
                    }
                    if (!br.HasViolations())
                    {
                        sa.Complete();
                    }
                }
            }
            return br;
        }

        // ====================================== Update the ActionDomainSettings for the current domain ==========
        public static BusinessResult UpdateActionDomainSettings(UpdateActionThreshold data)
        {
            // The three new values are dereferenced with .Value below, so each must be non-null.
            ParameterHelper.CheckNullParameter(data, "data");
            ParameterHelper.CheckNullParameter(data.NewDomainPlotCount, "NewDomainPlotCount");
            ParameterHelper.CheckNullParameter(data.NewDomainProdFactCount, "NewDomainProdFactCount");
            ParameterHelper.CheckNullParameter(data.NewDomainTotalSize, "NewDomainTotalSize");
            // -------- Loading of the ActionDomainSettings for the current domain ----------
            BusinessResult br;
            var service = new ActionDomainSettingsDalService();
            // Loads the current domain's own settings; br is set through the out parameter.
            var actionDomainSettings = (ActionDomainSettings)service.LoadDataBaseSettings(PVContextLevel.Domain, null, SqlQueryService.GetCurrentDomainId(), null, out br);

            if (br.HasViolations())
                return br;
            //No ActionDomainSettings for the Domain, Use the Lanlavik settings
            if (actionDomainSettings == null)
            {
                // When the domain has no settings row, the Lanlavik settings are copied under a new
                // Id and saved below at domain level. br from this load replaces the earlier one
                // and is checked before use.
                actionDomainSettings = (ActionDomainSettings)service.LoadDataBaseSettings(PVContextLevel.Lanlavik, null, SqlQueryService.GetLanlavikDomainId(), null, out br);
                if (br.HasViolations() || actionDomainSettings == null)
                    return br;
                // A new Id lets the copied Lanlavik settings be saved as a separate domain-level
                // row instead of the Lanlavik row.
                actionDomainSettings.Id = Guid.NewGuid();
            }
            // Update the data
            actionDomainSettings.PlotCountThreshold = data.NewDomainPlotCount.Value;
            // All three thresholds are replaced; none is merged with the stored values.
            actionDomainSettings.ProdFactorCountThreshold = data.NewDomainProdFactCount.Value;
            actionDomainSettings.TotalSizeThreshold = data.NewDomainTotalSize.Value;
            // -------- Execution de la modification ----------
            service.SaveDataBaseSettings(PVContextLevel.Domain, null, SqlQueryService.GetCurrentDomainId(), actionDomainSettings, null, out br);
            
            // br now holds the result of the save, which replaced the results of the loads.
            return br;
        }

        //-------------------------------------------Lister les actions ayant des parcelles sur campagne diférente------------------
        public static BusinessResult<List<ActionOnError>> ListActionWithPlotsOnOtherHarvestYear()
        {
            // The rows go into data.Value, while session errors collect in br and are merged into
            // data after the read.
            var data = new BusinessResult<List<ActionOnError>> { Value = new List<ActionOnError>() };
            var br = new BusinessResult();
            using (var sa = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                // Links each action to plots through the supports the action uses, and keeps pairs
                // whose harvest years differ. An action with two such plots yields two rows.
                const string commandText = @"
SELECT 
    A.DomainId, 
    FG.Name AS FarmGroup, 
    AHY.YearId AS ActionYear, 
    A.Id, 
    O.Name AS Operation, 
    A.StartingDate, 
    P.Name AS PlotName, 
    PHY.YearId AS PlotYear
FROM PV.ActionSupport Asup
INNER JOIN PV.Action A on A.DomainId = Asup.DomainId and Asup.ActionId = A.Id
INNER JOIN PV.FarmGroup FG on FG.DomainId = A.DomainId and FG.Id = A.FarmGroupId
INNER JOIN PV.HarvestYear AHY on A.DomainId = AHY.DomainId and A.HarvestYearId = AHY.Id
INNER JOIN PV.Operation O on A.DomainId = O.DomainId and A.OperationId = O.Id
INNER JOIN PV.Plot P on P.DomainId = Asup.DomainId and P.SupportId = Asup.SupportId
INNER JOIN PV.HarvestYear PHY on P.DomainId = PHY.DomainId and P.HarvestYearId = PHY.Id
WHERE A.DomainId = @DomainId
AND A.HarvestYearId <> P.HarvestYearId
ORDER BY A.DomainId, FG.Name, AHY.YearId, A.Id;";

                using (var command = sa.CreateSqlCommand(commandText))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var reader = command.ExecuteReader())
                    {
                        // Each row becomes one ActionOnError, kept in the query's order: domain,
                        // farm group name, action year, action id.
                        while(reader.Read())
                        {
                            var actionOnError = new ActionOnError();
                            actionOnError.DomainId = reader.GetValue<int>("DomainId");
                            actionOnError.ActionId = reader.GetValue<Guid>("Id");
                            actionOnError.ActionYearId = reader.GetValue<int>("ActionYear");
                            actionOnError.StartingDate = reader.GetValue<DateTime>("StartingDate");
                            actionOnError.FarmGroupName = reader.GetStringValue("FarmGroup");
                            actionOnError.OperationName = reader.GetStringValue("Operation");
                            actionOnError.PlotName = reader.GetStringValue("PlotName");
                            actionOnError.PlotYearId = reader.GetValue<int>("PlotYear");

                            data.Value.Add(actionOnError);
                        }
                    }
                }
                
                // Without this merge, a read error recorded in br would not appear in the returned
                // result or stop the commit.
                data.Merge(br);

                if (data.IsSuccess)
                {
                    sa.Complete();
                }
            }
            return data;
        }

        /// <summary>
        /// Suppression de tous les usages de phyto, sauf les usages nationaux liés à une préconisation.
        /// </summary>        
        /// <returns>Le nombre de lignes supprimées</returns>
        public static int DeleteAllPhytoUse(BusinessResult br)
        {
            // Batch size for each DELETE TOP. A stage that deletes exactly this many rows ends the
            // call, so each call removes at most one full batch per stage.
            var nbToDelete = 1000;
            using (var sa = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                //Queries
                const string commandDom = @"
DELETE TOP (@RowToDelete) PU
FROM PV.PhytoUse PU
INNER JOIN PV.Supply S ON PU.PhytoSupplyId = S.Id AND PU.DomainId = S.DomainId
WHERE PU.DomainId = @DomainId AND S.IsLocked = 1;";

                // Clears NationalId on the current domain's usages whose supply is not locked,
                // rather than deleting them.
                const string commandDomHerita1920 = @"
UPDATE PU SET PU.NationalId = NULL FROM PV.Phyto P
INNER JOIN PV.Supply S ON S.Id = P.PhytoId AND S.DomainId = P.DomainId
INNER JOIN PV.PhytoUse PU ON PU.PhytoSupplyId = P.PhytoId AND PU.DomainId = P.DomainId
WHERE S.IsLocked = 0 AND PU.NationalId IS NOT NULL AND PU.DomainId = @DomainId";

                // Removes Lanlavik-domain usages that carry a national id, up to one batch.
                const string commandDomWnl = @"  
DELETE TOP (@RowToDelete) FROM PV.PhytoUse   
WHERE DomainId = @DomainId AND NationalId IS NOT NULL
            ";

                // Removes the remaining Lanlavik-domain usages without a national id, up to one
                // batch.
                const string commandRef1920Wnl = @"  
DELETE TOP (@RowToDelete) FROM PV.PhytoUse   
WHERE DomainId = @DomainId AND NationalId IS NULL
            ";

                // Runs only after every delete stage found less than a full batch. It stamps the
                // sync date and resets sync versions; for concept 29 the client version is set to
                // the current change-tracking version.
                const string syncQuery = @"
UPDATE PV.Synchronization
SET LastSyncDate = GETDATE()
WHERE Id = 'D28DB1C7-F6C2-4452-8C4F-B30AFF72314A'
AND DomainId = @DomainId

UPDATE PV.ConceptLastSyncVersions
SET LastClientSyncVersion = 0,
    LastServerSyncVersion = 0
WHERE SyncServerId = 'E52C53EE-1C78-4CFB-9CA6-FC84E0B45305'
AND DomainId = @DomainId;

--Remet à 0 le CT des PhytoUses domaine ET référentiel de la synchro TK
UPDATE PV.ConceptLastSyncVersions
SET LastServerSyncVersion = 0,
LastClientSyncVersion = CHANGE_TRACKING_CURRENT_VERSION()
WHERE ConceptId = 29
AND SyncServerId IN (SELECT Id FROM PV.SyncServer WHERE ContextId IS NOT NULL)";

                //Execution queries
                var nbDeletedRow = SqlQueryService.ExecuteNonQuery(commandDom, sa.Connection, br,
                                                    SqlQueryService.CreateDomainIdParameter(), 
                                                    SqlQueryService.CreateIntParameter("@RowToDelete", nbToDelete));
                // Zero means a full batch was deleted. For example, deleting 1000 gives 0 and
                // returns at once, while deleting 400 gives 600 and moves on to the next stage.
                var rowToExecute= nbToDelete - nbDeletedRow;

                // A full batch commits and returns that stage's count, leaving the later stages
                // and the sync reset for a later call.
                if (br.IsSuccess && rowToExecute == 0)
                {
                    sa.Complete();
                    return nbDeletedRow;
                }

                // This and the later deletes take the Lanlavik domain id as @DomainId, not the
                // current domain's.
                nbDeletedRow = SqlQueryService.ExecuteNonQuery(commandDomWnl, sa.Connection, br,
                                                    SqlQueryService.CreateLanlavikDomainIdParameter(),
                                                    SqlQueryService.CreateIntParameter("@RowToDelete", nbToDelete));
                rowToExecute = nbToDelete - nbDeletedRow;

                if (br.IsSuccess && rowToExecute == 0)
                {
                    sa.Complete();
                    return nbDeletedRow;
                }

                // Runs between the two Lanlavik deletes, in the same session, with the current
                // domain's id.
                SqlQueryService.ExecuteNonQuery(commandDomHerita1920, sa.Connection, br,
                                                SqlQueryService.CreateDomainIdParameter());

                // The count returned from this stage adds the Lanlavik national-id stage's count
                // to this one.
                var nbDeletedRow2 = SqlQueryService.ExecuteNonQuery(commandRef1920Wnl, sa.Connection, br,
                                                    SqlQueryService.CreateLanlavikDomainIdParameter(),
                                                    SqlQueryService.CreateIntParameter("@RowToDelete", nbToDelete));
                rowToExecute = nbToDelete - nbDeletedRow2;


                // Reached only when the earlier deletes in this call each found less than a full
                // batch.
                if (br.IsSuccess && rowToExecute == 0)
                {
                    sa.Complete();
                    return nbDeletedRow + nbDeletedRow2;
                }

                // The row-count parameter is also passed here, though the sync query does not
                // reference it.
                SqlQueryService.ExecuteNonQuery(syncQuery, sa.Connection, br,
                                                 SqlQueryService.CreateLanlavikDomainIdParameter(),
                                                 SqlQueryService.CreateIntParameter("@RowToDelete", nbToDelete));


                // Valide uniquement s'il ne n'a pas d'erreur (plus de PhytoUse à supprimer)
                if (br.IsSuccess)
                {
                    sa.Complete();
                }
            }
            // A return of 0 marks the pass that ran every stage and the sync reset, even if that
            // pass deleted some rows.
            return 0;
        }

        /// <summary>
        /// Obtient le nombre total de ligne PhytoUse concernées (ceux du domaine et ceux du référentiel d'lanlavik)
        /// </summary>
        /// <returns>Le nombre total de lignes concernées</returns>
        public static int GetTotalPhytoUseCount(BusinessResult br)
        {
            // Computes the total in one query from two counts, with the Lanlavik domain id and the
            // current domain id as separate parameters.
            using (var sa = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                // The total counts every Lanlavik-domain usage plus the current domain's usages on
                // locked supplies. This matches the rows the purge deletes, except for usages
                // whose NationalId is cleared rather than deleted.
                const string commandText = @"
            SELECT 
               (SELECT COUNT(*) 
                FROM PV.PhytoUse 
                WHERE DomainId = @LanlavikDomainId) 
               + 
               (SELECT COUNT(*) 
                FROM PV.PhytoUse PU 
                INNER JOIN PV.Supply S ON PU.PhytoSupplyId = S.Id AND PU.DomainId = S.DomainId 
                WHERE PU.DomainId = @DomainId AND S.IsLocked = 1);";
                using (var command = sa.CreateSqlCommand(commandText))
                {
                    // CreateDomainIdParameter supplies @DomainId for the current domain, while
                    // @LanlavikDomainId is set explicitly.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // The value is returned directly from inside the using blocks, so the session
                    // is disposed without Complete being called.
                    return command.ExecuteScalar().CommandResultAsInt.Value;
                }
            }
        }
	}
}
