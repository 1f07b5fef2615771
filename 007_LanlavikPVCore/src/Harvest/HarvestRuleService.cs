/*
 * Checks harvest records against the database and the rules around them, and writes each problem
 * as a violation in a BusinessResult rather than throwing for most failures. The checks cover name
 * unicity within a botanical species and domain, whether a harvest, or any harvest of an
 * operation, is used by an action support, whether the harvest's unit kind matches the unit set up
 * for its species, and whether the vegetal product choice fits the species. The database checks
 * take an optional Connect: when none is given they open their own connection and dispose it at
 * the end of the normal path. During synchronization, usage and linked-data problems go through
 * the lazily created SyncHarvestRuleService instead of plain violations. The vegetal product
 * checks call the injected IVegetalProductDAL and merge its BR into the result they return.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Core.Harvest.VegetalProduct;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Harvest
{
    /// <summary>
    /// Class HarvestRuleService
    /// </summary>
    public class HarvestRuleService
    {
        #region Private Fields -------------------------------

        /// <summary>
        /// Source of the vegetal product counts and lists used by IsVegetalProductSetOk and
        /// IsVegetalProductAuthorized. Its BR is merged after each call, so a DAL failure becomes a
        /// failure of the returned result.
        /// </summary>
        private readonly IVegetalProductDAL _vegetalProductDAL;

        #endregion

        #region private Properties ---------------------------
        /// <summary>
        /// Gets the sync harvest rule service.
        /// </summary>
        /// <value>The sync harvest rule service.</value>
        private SyncHarvestRuleService _syncHarvestRuleService;
        /// <summary>
        /// Created on first access and reused afterwards, so each HarvestRuleService instance holds
        /// at most one SyncHarvestRuleService.
        /// </summary>
        public SyncHarvestRuleService SyncHarvestRuleService
        {
            get
            {
                if (_syncHarvestRuleService == null)
                {
                    _syncHarvestRuleService = new SyncHarvestRuleService();
                }

                return _syncHarvestRuleService;
            }
        }

        /// <summary>
        /// Retourne une valeur indiquant si la modification de la récolte correspond à une action de synchronisation.
        /// </summary>
        /// <value>
        /// 	<c>true</c> si synchronisation; sinon, <c>false</c>.
        /// </value>
        public bool IsSynchronizing
        {
            get
            {
                // Current is tested for null first, so a call made outside any service context
                // counts as not synchronizing instead of throwing.
                return ServiceContextPV.Current != null && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization;
            }
        }
        #endregion
        #region Constructor --------------------------------

        /// <summary>
        /// Lets callers supply the DAL. The parameterless constructor chains here with a new
        /// VegetalProductDAL.
        /// </summary>
        public HarvestRuleService(IVegetalProductDAL vegetalProductDAL)
        {
            _vegetalProductDAL = vegetalProductDAL;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HarvestRuleService"/> class.
        /// </summary>
        public HarvestRuleService() : this(new VegetalProductDAL())
        {
        }

        #endregion

        #region Public methods ---------------------------
        /// <summary>
        /// Cette méthode permet de vérifier si l'Name saisi pour une Récolte est unique.
        /// </summary>
        /// <param name="harvest">Name</param>
        /// <param name="changeHarvestId">bool : Si True on recherche un Id libre à partir d'une Id Name existante</param>
        /// <param name="connect">Connection</param>
        /// <param name="businessResult">La variable businessResult permet de mettre des erreurs dans les collections adéquats.</param>
        public void CheckHarvestUnicity(Common.Harvest.Harvest harvest, bool changeHarvestId, Connect connect,
                                 BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvest, "harvest");
            // The base query matches name, species and domain. Extra clauses are appended below
            // depending on the call, and a semicolon is added last.
            string sqlQuery = @"SELECT
                                            Id 
                                        FROM
                                            PV.Harvest
                                        WHERE
                                            Name = @Name
                                            AND BotanicalSpeciesId = @BotanicalSpeciesId
                                            AND DomainId = @DomainId
                                        ";
            // With a caller connection the check joins the ambient transaction. Without one, it
            // runs in a transaction of its own.
            TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;
            bool premierTour = false;
            if (connect == null)
            {
                transactionScopeOption = TransactionScopeOption.RequiresNew;
            }
            // A local BusinessResult only keeps the code below free of null checks; violations
            // written to it never reach the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
            {
                // premierTour records that this method opened the connection and must dispose it.
                // It also decides whether the query excludes the harvest's own Id.
                if (connect == null)
                {
                    connect = new Connect();
                    connect.Open();
                    premierTour = true;
                }
                // The harvest's own row is excluded only when this method opened the connection,
                // so that harvest alone is not reported as a duplicate. With a caller connection,
                // any row with the same name, species and domain counts, including the harvest's
                // own row.
                if (premierTour)
                {
                    sqlQuery += " AND Id <> @Id ";
                }
                // In this mode only custom harvests count as matches. The Id of the first match is
                // then copied onto the harvest below.
                if (changeHarvestId)
                {
                    sqlQuery += " AND IsCustom = 1 ";
                }
                sqlQuery += ";";
                try
                {
                    using (var cmdSel = connect.CreateSqlCommand(sqlQuery))
                    {
                        // The @Id parameter is added only when the Id clause was appended, which
                        // keeps the placeholders and the parameters in step.
                        cmdSel.Parameters.Clear();
                        cmdSel.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdSel.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", harvest.HarvestDescription.Name, false));
                        cmdSel.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId",
                                                                                 harvest.HarvestDescription.
                                                                                     BotanicalSpeciesId));
                        if (premierTour)
                        {
                            cmdSel.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", harvest.Id));
                        }
                        using (var reader = cmdSel.ExecuteReader())
                        {
                            // Only the first row is read; one existing row is enough to record the
                            // unicity error. Example: with changeHarvestId true and a custom row
                            // found, harvest.Id takes that row's Id, and the error is still added.
                            if (reader.Read())
                            {
                                if (changeHarvestId)
                                {
                                    harvest.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                }
                                string[] param ={ harvest.HarvestDescription.Name};
                                // The violation is filed under HarvestDescription, then its Name
                                // property, so the message attaches to the name field. The name
                                // itself is passed as the message argument.
                                businessResult.EntitiesRef[harvest].PropertiesRef["HarvestDescription"].
                                                EntityChildRef[harvest.HarvestDescription].PropertiesRef["Name"].Violations.
                                                Add(
                                                    BusinessErrorKindsPV.EntityRef.Unicity,
                                                    BusinessViolationLevel.Error,
                                                    "Core.Harvest.Message.HarvestNameUnicity", param);
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlException)
                {
                    // SQL errors become violations on businessResult and are not rethrown. The
                    // scope below is still completed.
                    var analyzer = new SqlDataExceptionHandlerHarvest();
                    analyzer.Analyze(sqlException, businessResult);
                }

                // Completing a RequiresNew scope lets it commit on dispose. In a Required scope
                // the outer transaction still decides the outcome.
                scope.Complete();
                if (premierTour)
                {
                    connect.Dispose();
                }
            }
        }

        /// <summary>
        /// Cette méthode permet de vérifier si une récolte fréquente est utilisée.
        /// </summary>
        /// <param name="harvestId">Guid</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">La variable businessResult permet de mettre des erreurs dans les collections adéquats.</param>
        public void CheckHarvestUsed(Guid harvestId, Connect connect, BusinessResult businessResult)
        {
            // Si la récolte été porté sur une action on ne peut pas la supprimer
            ParameterHelper.CheckNullParameter(harvestId, "harvestId");

            // A local result keeps the code free of null checks, but the caller never sees what is
            // written to it.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            string sqlQueryA = string.Empty;
            string sqlQueryB = string.Empty;
            SqlCommand cmdSel;
            SqlDataReader reader;
            bool premierTour = false;
            Common.Harvest.Harvest usedHarvest = null;

            // Query A always returns exactly one int, 1 or 0, which is why ExecuteScalar can be
            // cast straight to int below.
            sqlQueryA = @"  IF EXISTS ( SELECT PV.ActionSupport_Harvest.HarvestId
                                                    FROM PV.ActionSupport_Harvest
                                                    WHERE PV.ActionSupport_Harvest.HarvestId = @HarvestId
                                                    AND PV.ActionSupport_Harvest.DomainId = @DomainId)
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";

            // Requête de récupération des informations sur l'entité
            sqlQueryB = @" SELECT 
                                                PV.Harvest.BotanicalSpeciesId,
                                                PV.Harvest.Name
                                            FROM PV.Harvest
                                            WHERE PV.Harvest.Id = @HarvestId
                                            AND PV.Harvest.DomainId = @DomainId;";

            // Ownership here depends on the connection state, not on whether a connection was
            // passed. A caller's connection that arrives closed is opened here and is also
            // disposed here.
            if (connect == null)
            {
                connect = new Connect();
            }
            if (connect.CurrentConnection.State != System.Data.ConnectionState.Open)
            {
                connect.Open();
                premierTour = true;
            }

            try
            {
                using (cmdSel = connect.CreateSqlCommand(sqlQueryA))
                {
                    cmdSel.Parameters.Clear();
                    cmdSel.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmdSel.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId));
                    // A result of 1 means at least one action support in the current domain
                    // references the harvest. In that case the harvest cannot be deleted and a
                    // violation is recorded.
                    if ((int)cmdSel.ExecuteScalar() > 0)
                    {
                        //Créer l'object de la base de données
                        using (cmdSel = connect.CreateSqlCommand(sqlQueryB))
                        {
                            // Récupérer les données sur l'entité
                            usedHarvest = new Common.Harvest.Harvest
                            {
                                Id = harvestId,
                                HarvestDescription = new HarvestDescription()
                            };
                            cmdSel.Parameters.Clear();
                            cmdSel.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", harvestId));
                            cmdSel.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            using (reader = cmdSel.ExecuteReader())
                            {
                                // If no harvest row is found, name and species keep their
                                // defaults, but the usage violation below is still added.
                                if (reader.Read())
                                {
                                    usedHarvest.HarvestDescription.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                    usedHarvest.HarvestDescription.BotanicalSpeciesId =
                                        SqlQueryService.GetIntFromDataReader(reader, "BotanicalSpeciesId");
                                }
                            }
                            // During synchronization the usage is reported through the sync
                            // service with the used-supply error kind. Otherwise a UsingError
                            // violation is put on the entity.
                            if(ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization)
                            {
                                SyncHarvestRuleService
                                    .AddBusinessSyncMessage(usedHarvest,
                                        new SyncHarvestMessageParameters
                                        {
                                            MessageId = "Core.Harvest.Message.HarvestUsedError",
                                            ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply
                                        },
                                        connect, businessResult);
                            }
                            else
                            {
                                businessResult.EntitiesRef[usedHarvest].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError,
                                                                            BusinessViolationLevel.Error);
                            }
                            
                        }
                    }
                }
                // The connection is disposed only when this method opened it, and only on the
                // normal path.
                if (premierTour)
                {
                    connect.Dispose();
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException sqlException)
            {
                // SQL errors are recorded against a fresh Harvest that carries only the Id and are
                // not rethrown.
                var analyzer = new SqlDataExceptionHandlerHarvest();
                analyzer.Analyze(sqlException, new Common.Harvest.Harvest
                {
                    Id = harvestId
                }, businessResult);
            }
        }

        /// <summary>
        /// Cette méthode permet de vérifier si une récolte fréquente est utilisée.
        /// Un business result plutot qu'une liste de SqlDataExceptionHandler sinon on ne trouvera pas l'objet 
        /// dans le businessResult pour associer les messages d'erreur à la bonne ligne dans l'IHM
        /// </summary>
        /// <param name="operation">BuOperation</param>
        /// <param name="businessResult"></param>
        public void CheckHarvestUsed(Common.List.Operation.Operation operation, BusinessResult businessResult)
        {
            // Si la récolte été porté sur une action on ne peut pas la supprimer
            ParameterHelper.CheckNullParameter(operation, "operation");
            // A null businessResult is replaced locally, so violations written to it stay inside
            // this method.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            string sqlQuery;
            // This overload always opens its own connection, and the using block disposes it.
            using (Connect connect = new Connect())
            {
                // Action is joined to ActionSupport_Harvest on ActionId. The query gives 1 if any
                // action of the operation has a harvest in the current domain, otherwise 0.
                sqlQuery = @"IF EXISTS (SELECT
                                                        PV.ActionSupport_Harvest.HarvestId
                                                 FROM
                                                        PV.ActionSupport_Harvest,
                                                        PV.Action
                                                 WHERE
                                                        PV.Action.OperationId = @OperationId
                                                        AND PV.Action.Id = PV.ActionSupport_Harvest.ActionId
                                                        AND PV.ActionSupport_Harvest.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";
                using (var cmdSel = connect.CreateSqlCommand(sqlQuery))
                {
                    connect.Open();
                    try
                    {
                        cmdSel.Parameters.Clear();
                        cmdSel.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                        cmdSel.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // When the operation's actions carry harvests, the violation is put on the
                        // operation's IsHarvestVisible property, with the operation name as the
                        // message argument.
                        if ((int)cmdSel.ExecuteScalar() > 0)
                        {
                            string[] param = { operation.Name };
                            businessResult.EntitiesRef[operation].PropertiesRef["IsHarvestVisible"].Violations.Add(
                                BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error,
                                "Core.List.Operation.%Activity%.InputOperationForm.HarvestUsed", param);
                        }
                        return;
                    }
                    catch (Microsoft.Data.SqlClient.SqlException sqlException)
                    {
                        var analyzer = new SqlDataExceptionHandlerOperation();
                        analyzer.Analyze(sqlException, operation, businessResult);
                        // Unlike the other checks, this one both records the SQL error and
                        // rethrows it.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Cette méthode permet de vérifier si l'unité de relevé de la récolte est identique à celle de son
        /// espèce botanique.
        /// </summary>
        /// <param name="harvest">Harvest</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">La variable businessResult permet de mettre des erreurs dans les collections adéquats.</param>
        public void CheckHarvestUnit(Common.Harvest.Harvest harvest, Connect connect,
                                     BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvest, "harvest");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // The unit kind code of the harvest's unit is compared with the unit kind from the
            // domain's species settings when that exists, and otherwise with the unit kind of the
            // species' default unit.
            string sqlQuery = string.Empty;
            string sqlQueryUnit = string.Empty;
            string sqlQueryUnitInSetting = string.Empty;
            SqlCommand cmdSelUnitInSetting, cmdSel, cmdSelBotaSpec;
            string unitKindBotaSpec = string.Empty;
            string unitKindUnitInSetting = string.Empty;
            string unitKindUnit = string.Empty;
            string unitKindNameBotaSpec = string.Empty;
            string unitKindNameUnitInSetting = string.Empty;
            string unitKindCodeUnit = string.Empty;
            bool premierTour = false;

            // Units may belong to either the current domain or the Lanlavik domain, so both domain
            // ids are accepted.
            sqlQueryUnit = @"   SELECT PV.Unit.UnitKindCode
                                                FROM PV.Unit 
                                                WHERE PV.Unit.Id = @UnitId
                                                AND PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId);";


            // The species' default unit is joined to its unit kind. The kind's display name comes
            // from the resource expression built by GetResourceString, under the alias
            // UnitKindName.
            sqlQuery = @"   SELECT PV.Unit.UnitKindCode as UnitKindCode, " + SqlQueryService.GetResourceString("PV_System.UnitKind.NameResourceId", "UnitKindName") + @" FROM PV.Unit
                                                                        INNER JOIN PV_System.BotanicalSpecies ON PV_System.BotanicalSpecies.UnitId = PV.Unit.Id
                                                                        INNER JOIN PV_System.UnitKind ON PV_System.UnitKind.Code = PV.Unit.UnitKindCode
                                                                        WHERE PV_System.BotanicalSpecies.Id = @BotanicalSpeciesId
                                                                        AND PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId)
                                                                        AND PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId
                                                                        AND PV_System.UnitKind.DomainId = @LanlavikDomainId
                                                                        ;";


            // Same shape as the species query, but the unit comes from the species settings row of
            // the current domain.
            sqlQueryUnitInSetting = @"  SELECT PV.Unit.UnitKindCode as UnitKindCode, " + SqlQueryService.GetResourceString("PV_System.UnitKind.NameResourceId", "UnitKindName") + @" FROM PV.Unit
                                                                        INNER JOIN PV.BotaSpecSettings_BotaSpec ON PV.BotaSpecSettings_BotaSpec.UnitId = PV.Unit.Id
                                                                        INNER JOIN PV_System.UnitKind ON PV_System.UnitKind.Code = PV.Unit.UnitKindCode
                                                                        WHERE PV.BotaSpecSettings_BotaSpec.BotanicalSpeciesId = @BotanicalSpeciesId
                                                                        AND PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId)
                                                                        AND PV.BotaSpecSettings_BotaSpec.DomainId = @DomainId
                                                                        AND PV_System.UnitKind.DomainId = @LanlavikDomainId;";
            // A connection opened here is flagged so it is disposed at the end of the normal path.
            if (connect == null)
            {
                connect = new Connect();
                connect.Open();
                premierTour = true;
            }
            try
            {
                using (cmdSel = connect.CreateSqlCommand(sqlQueryUnit))
                {
                    cmdSel.Parameters.Clear();
                    cmdSel.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmdSel.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmdSel.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", harvest.HarvestDescription.UnitId));
                    // Formatting with "{0}" turns a null or DBNull scalar into an empty string. A
                    // unit that is not found therefore gives "" rather than null.
                    unitKindCodeUnit = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", cmdSel.ExecuteScalar());
                }

                using (cmdSelBotaSpec = connect.CreateSqlCommand(sqlQuery))
                {
                    cmdSelBotaSpec.Parameters.Clear();
                    cmdSelBotaSpec.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmdSelBotaSpec.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmdSelBotaSpec.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId",
                                                                                 harvest.HarvestDescription.
                                                                                     BotanicalSpeciesId));
                    using (var reader = cmdSelBotaSpec.ExecuteReader())
                    {
                        // Only the first row is used. If none is found, the species code and name
                        // stay empty strings.
                        if (reader.Read())
                        {
                            unitKindBotaSpec = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", SqlQueryService.GetObjectFromDataReader(reader, "UnitKindCode"));
                            unitKindNameBotaSpec = SqlQueryService.GetStringFromDataReader(reader, "UnitKindName");
                        }
                    }
                }
                using (cmdSelUnitInSetting = connect.CreateSqlCommand(sqlQueryUnitInSetting))
                {
                    cmdSelUnitInSetting.Parameters.Clear();
                    cmdSelUnitInSetting.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmdSelUnitInSetting.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmdSelUnitInSetting.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId",
                                                                                 harvest.HarvestDescription.BotanicalSpeciesId));
                    // ExecuteScalar returns the first column, UnitKindCode, of the settings row.
                    // The reader below runs the same query again and overwrites that value when a
                    // row exists, and also reads the kind name.
                    unitKindUnitInSetting = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", cmdSelUnitInSetting.ExecuteScalar());
                    using (var reader = cmdSelUnitInSetting.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            unitKindUnitInSetting = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", SqlQueryService.GetStringFromDataReader(reader, "UnitKindCode"));
                            unitKindNameUnitInSetting = SqlQueryService.GetStringFromDataReader(reader, "UnitKindName");
                        }
                    }
                }

                // A species setting in the domain takes precedence over the species default.
                // Example: the setting's kind is A and the harvest unit's kind is B, so an error
                // is added with the species id and the setting's kind name.
                if (!string.IsNullOrEmpty(unitKindUnitInSetting))
                {
                    if (unitKindUnitInSetting != unitKindCodeUnit)
                    {
                        // The species id is formatted with the current culture because it is shown
                        // in a user message.
                        string[] param = { harvest.HarvestDescription.BotanicalSpeciesId.ToString(System.Globalization.CultureInfo.CurrentCulture), unitKindNameUnitInSetting };
                        businessResult.EntitiesRef[harvest].
                                        Violations.Add(
                                        BusinessErrorKindsPV.EntityRef.EntityRefBase,
                                        BusinessViolationLevel.Error,
                                        "Core.Harvest.Message.HarvestUnitKindError", param);
                    }
                }
                else
                {
                    // Without a setting, the harvest is compared with the species default. If both
                    // codes are empty there is no error. If only the default is missing, any
                    // non-empty harvest unit kind gives an error with an empty kind name.
                    if (unitKindBotaSpec != unitKindCodeUnit)
                    {
                        string[] param = { harvest.HarvestDescription.BotanicalSpeciesId.ToString(System.Globalization.CultureInfo.CurrentCulture), unitKindNameBotaSpec };
                        businessResult.EntitiesRef[harvest].
                                        Violations.Add(
                                        BusinessErrorKindsPV.EntityRef.EntityRefBase,
                                        BusinessViolationLevel.Error,
                                        "Core.Harvest.Message.HarvestUnitKindError", param);
                    }
                }
                // Disposal happens only on the normal path and only when this method opened the
                // connection.
                if (premierTour)
                {
                    connect.Dispose();
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException sqlException)
            {
                // SQL errors become violations and are not rethrown.
                var analyzer = new SqlDataExceptionHandlerHarvest();
                analyzer.Analyze(sqlException, businessResult);
            }
        }

        /// <summary>
        /// Cette méthode permet de rajouter un (Nombre)  à la fin du Name de la désignation en
        /// fonction de la liste des Name de la collection d'entités pour les désignations
        /// que le Name est déja utilisé.
        /// </summary>
        /// <param name="harvest">Harvest</param>
        /// <param name="harvests">Harvests</param>
        public void SetUnicity(Common.Harvest.Harvest harvest, HarvestCollection harvests)
        {
            // Every name in harvests counts as taken, including this harvest's own name if it is
            // in the collection. CommonRule.FindAvailableName picks the resulting name, which
            // replaces the current one.
            CommonRule cr = new CommonRule();

            harvest.HarvestDescription.Name = cr.FindAvailableName(harvest.HarvestDescription.Name,
                                                                   from item in harvests
                                                                   select item.HarvestDescription.Name);
        }

        /// <summary>
        /// Cette méthode permet de vérifier si des entitées liées à la récolte ont été supprimées.
        /// </summary>
        /// <param name="harvests">Harvests</param>
        /// <param name="businessResult">La variable businessResult permet de mettre des erreurs dans les collections adéquats.</param>
        public void CheckLinkedData(HarvestCollection harvests, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(harvests, "harvests");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Runs only for a non-empty collection during synchronization. Each harvest's UnitId
            // is looked up as an Id in PV.Unit, and a unit that is not found is reported as
            // deleted description data.
            if (harvests.Any() && IsSynchronizing)
            {
                SyncHarvestRuleService.CheckExistingData(
                                             harvests, harvest => harvest.HarvestDescription.UnitId,
                                             new SyncHarvestMessageParameters
                                             {
                                                 MessageId = "Core.Harvest.Message.ShorHarvestSyncMessage",
                                                 ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                                             },
                                             "PV.Unit", "Id", DataKinds.ExternalBaseObject, null, businessResult);
            }
        }

        /// <summary>
        /// Cette méthode permet de supprimer les caractères non autorisés sur la désignation
        /// </summary>
        /// <param name="harvest"></param>
        public static void CheckForbiddenCharacters(Common.Harvest.Harvest harvest)
        {
            // Rewrites the name in place, without any database access.
            harvest.HarvestDescription.Name = CommonRule.RemoveForbiddenCharacters(harvest.HarvestDescription.Name);
        }

        /// <summary>
        /// Value is true when the species has no vegetal products, or when it has some and the
        /// harvest has a VegetalProductId. Example: count 3 and no id gives false. If the DAL
        /// fails, the method returns early with Value still true, so callers must check IsSuccess
        /// first.
        /// </summary>
        public Lanlavik.Data.BusinessResult<Boolean> IsVegetalProductSetOk(Common.Harvest.Harvest harvest)
        {
            Lanlavik.Data.BusinessResult<Boolean> br = new Data.BusinessResult<Boolean>();

            br.Value = true;

            Int32 count = _vegetalProductDAL.CountFromBotanicalSpeciesId(harvest.HarvestDescription.BotanicalSpeciesId);

            // Brings the DAL's errors into br, so IsSuccess reflects the count call.
            br.Merge(_vegetalProductDAL.BR);

            if (!br.IsSuccess)
            {
                return br;
            }

            br.Value = count == 0 || (count > 0 && harvest.CuadernoInfo.VegetalProductId.HasValue);

            return br;
        }

        /// <summary>
        /// Value is true when no vegetal product is chosen, or when the chosen Id is among the
        /// species' products. Example: species products {P1, P2} and a chosen P3 gives false. If
        /// the DAL fails, the method returns early with Value still false.
        /// </summary>
        public Lanlavik.Data.BusinessResult<Boolean> IsVegetalProductAuthorized(Common.Harvest.Harvest harvest)
        {
            Lanlavik.Data.BusinessResult<Boolean> br = new Data.BusinessResult<Boolean>();

            br.Value = false;

            if (!harvest.CuadernoInfo.VegetalProductId.HasValue)
            {
                br.Value = true;

                return br;
            }

            // The product list is loaded only when an Id is set, because an empty choice is
            // accepted without a lookup.
            List<Common.Harvest.VegetalProduct.VegetalProduct> vegetalProducts =
                _vegetalProductDAL.LoadFromBotanicalSpeciesId(harvest.HarvestDescription.BotanicalSpeciesId);

            br.Merge(_vegetalProductDAL.BR);

            if (!br.IsSuccess)
            {
                return br;
            }

            // An empty list always gives false once an Id is set, because Contains cannot match
            // anything.
            br.Value = vegetalProducts.Count > 0 &&
                       vegetalProducts.Select(vegetalProduct => vegetalProduct.Id).Contains(harvest.CuadernoInfo.VegetalProductId.Value);

            return br;
        }

        /// <summary>
        /// Does nothing when function "303" is Disabled. Otherwise the set check runs first and the
        /// authorization check second. The method stops at the first failure or error, so at most
        /// one of the two messages is added. functionManager must not be null.
        /// </summary>
        public void CheckCuadernoInfo(Common.Harvest.Harvest harvest, Data.BusinessResult br, FunctionManager functionManager)
        {
            if (functionManager.GetFunction("303").RightType == RightType.Disabled)
            {
                return;
            }

            Lanlavik.Data.BusinessResult<Boolean> vegetalProductSetOk = IsVegetalProductSetOk(harvest);

            // Merging copies any DAL errors into the caller's br, so the IsSuccess test below also
            // stops on errors br already held before this call.
            br.Merge(vegetalProductSetOk);

            if (!br.IsSuccess)
            {
                return;
            }

            if (!vegetalProductSetOk.Value)
            {
                // The error is tied to the VegetalProductId field through the expression, so the
                // message can point at that field.
                br.AddError(() => harvest.CuadernoInfo.VegetalProductId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Harvest.Message.VegetalProductRequired");

                return;
            }

            Lanlavik.Data.BusinessResult<Boolean> vegetalProductAuthorized = IsVegetalProductAuthorized(harvest);

            // The authorization check runs only once a product is known to be set, or when the
            // species needs none.
            br.Merge(vegetalProductAuthorized);

            if (!br.IsSuccess)
            {
                return;
            }

            if (!vegetalProductAuthorized.Value)
            {
                br.AddError(() => harvest.CuadernoInfo.VegetalProductId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Harvest.Message.VegetalProductNotAuthorized");
            }
        }

        #endregion
    }
}
