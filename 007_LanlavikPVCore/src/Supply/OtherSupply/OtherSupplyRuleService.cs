/*
 * Runs business-rule checks on "other supply" entities and records each problem as a violation in
 * a BusinessResult, attached to the entity's property path. CheckOtherSupply is the aggregate
 * entry: it runs the database name-uniqueness check, then the farm-group-change check when that
 * level is requested, then the two unit checks and the inherited CheckSupply, and merges each
 * sub-result so every violation is kept. The database checks build parameterized SQL scoped by
 * domain id, run it on a Connect, and hand any SqlException to SqlDataExceptionHandlerOtherSupply
 * together with the result. When the ambient ServiceContextPV marks the caller as Sync, the usage
 * and linked-data checks go through one lazily created SyncOtherSupplyRuleService to record sync
 * messages. SetUnicity differs from the rest: it renames the supplies in place instead of only
 * reporting.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    /// <summary>
    /// Rule de l'entity other supply
    /// </summary>
    public class OtherSupplyRuleService : SupplyRuleService<Common.Supply.OtherSupply.OtherSupply>
    {
        //Les syncRules
        private SyncOtherSupplyRuleService _syncOtherSupplyRuleService;
        /// <summary>
        /// Sync Other Supply Rule Service
        /// </summary>
        public SyncOtherSupplyRuleService SyncOtherSupplyRuleService
        {
            get
            {
                // Created on first access and then reused for the life of this rule instance, so
                // the usage check and both linked-data checks share one sync service object.
                if (_syncOtherSupplyRuleService == null)
                {
                    _syncOtherSupplyRuleService = new SyncOtherSupplyRuleService();
                }
                return _syncOtherSupplyRuleService;
            }
        }

        /// <summary>
        /// Indique si un service de synchronisation utilise le service courant
        /// </summary>
        public bool IsSynchronizing
        {
            get
            {
                // A missing ambient context counts as not synchronizing; only an existing context
                // whose caller kind is Sync returns true.
                return ServiceContextPV.Current != null && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Sync;
            }
        }

        #region IsUsed
        /// <summary>
        /// Permet de vérifier si l'autre prestation est utilisée
        /// </summary>
        /// <param name="otherSupply">L'autre prestation à tester</param>
        /// <param name="connect">Connection ouverte</param>
        /// <returns></returns>
        public BusinessResult CheckOtherSupplyUsed(Common.Supply.OtherSupply.OtherSupply otherSupply, Lanlavik.Progiciel.Data.Connect connect)
        {
            // The argument is checked before any connection is opened or borrowed.
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");

            BusinessResult result = new BusinessResult();
            SqlDataReader dataReader;
            string sqlIsUsed = string.Empty;
            string sqlGetFarmGroup = string.Empty;
            string unitSymbol = string.Empty;

            // Returns 1 when the supply id is referenced in the current domain by any of four
            // sources: action support links (joined to PV.OtherSupply so only other supplies
            // match), item supply entries, harvest invoice line destinations, or equipment
            // maintenance supplies. Otherwise it returns 0. The UNION is used only as an existence
            // test, so its duplicate removal has no effect on the answer.
            sqlIsUsed = @"
IF EXISTS (
    SELECT PV.ActionSupport_Supply.SupplyId
    FROM PV.ActionSupport_Supply
    INNER JOIN PV.OtherSupply ON PV.OtherSupply.SupplyId = PV.ActionSupport_Supply.SupplyId
    WHERE PV.ActionSupport_Supply.SupplyId = @SupplyId
    AND PV.ActionSupport_Supply.DomainId = @DomainId

    UNION

    -- Vérification de la non utilisation dans les lignes de factures
    SELECT PV.ItemSupplyEntry.SupplyId
    FROM PV.ItemSupplyEntry
    WHERE PV.ItemSupplyEntry.SupplyId = @SupplyId
    AND PV.ItemSupplyEntry.DomainId = @DomainId

    UNION

    SELECT PV.HarvestInvoiceLineDestination.SupplyId
    FROM PV.HarvestInvoiceLineDestination
    WHERE PV.HarvestInvoiceLineDestination.DomainId = @DomainId
        AND PV.HarvestInvoiceLineDestination.SupplyId = @SupplyId

    UNION

    SELECT EMS.OtherSupplyId
    FROM PV.EquipmentMaintenanceSupply EMS
    WHERE EMS.OtherSupplyId = @SupplyId
    AND EMS.DomainId = @DomainId
)
   SELECT 1
ELSE
   SELECT 0;";

            // Runs only after usage is found. It reads the unit symbol, taking the localized
            // resource string when there is one and falling back to the raw Symbol through ISNULL,
            // and reads the farm group stored for the supply. These feed the message parameters
            // and the farm-group comparison made during sync.
            sqlGetFarmGroup = @" SELECT 
                                                ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) as UnitSymbol,
                                                PV.OtherSupply.FarmGroupId
                                            FROM PV.Unit
                                                INNER JOIN PV.Supply ON PV.Supply.UnitId = PV.Unit.Id
                                                INNER JOIN PV.OtherSupply ON (PV.OtherSupply.DomainId = PV.Supply.DomainId AND PV.OtherSupply.SupplyId = PV.Supply.Id)
                                            WHERE PV.Supply.Id = @SupplyId
                                            AND PV.Supply.DomainId = @DomainId;";

            Lanlavik.Progiciel.Data.Connect serviceConnection;

            // With a null connect the method owns a new connection, opens it here and disposes it
            // at the end. Otherwise it runs on the caller's connection and leaves that connection
            // open for the caller.
            if (connect == null)
            {
                serviceConnection = new Lanlavik.Progiciel.Data.Connect();
                serviceConnection.Open();
            }
            else
            {
                serviceConnection = connect;
            }

            try
            {
                // vérification de l'utilisation
                using (SqlCommand command = serviceConnection.CreateSqlCommand(sqlIsUsed))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", otherSupply.Id));
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", otherSupply.OtherSupplyDescription.FarmGroupId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The query selects the integer literal 1 or 0, so the scalar casts straight
                    // to int; anything above zero means the supply is in use.
                    if ((int)command.ExecuteScalar() > 0)
                    {
                        using (SqlCommand command2 = serviceConnection.CreateSqlCommand(sqlGetFarmGroup))
                        {
                            command2.Parameters.Clear();
                            command2.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", otherSupply.Id));
                            command2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // The rights functions are loaded on the same connection. A null
                            // manager makes the code below fall back to the generic message key.
                            FunctionManager functionManager = ComputeRightDalService.GetFunctions(serviceConnection, result, false);
                            Guid? otherSupplyFarmGroupId = null;

                            using (dataReader = command2.ExecuteReader())
                            {
                                // If the join finds no row, unitSymbol stays empty and the stored
                                // farm group stays null. During sync, that null sends the code to
                                // the plain usage error.
                                if (dataReader.Read())
                                {
                                    unitSymbol = SqlQueryService.GetStringFromDataReader(dataReader, "UnitSymbol");
                                    otherSupplyFarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "FarmGroupId");
                                }
                            }

                            // The message parameters are the supply name followed by the unit
                            // symbol.
                            string[] messageParameters = new string[2] { otherSupply.SupplyDescription.Name, unitSymbol };

                            // Plusieurs filières -> pas de message spécifique (on aurait pu utiliser le FarmGroupResourceKind à 0 mais il est vide et utilisé plus bas)
                            string defaultMessageKey;
                            if (functionManager == null)
                            {
                                defaultMessageKey = "Core.Supply.OtherSupply.Message.OtherSupplyUsedError";
                            }
                            else
                            {
                                // The key is built by inserting the farm-group resource kind name
                                // between a fixed prefix and suffix. For a kind named X the key is
                                // "Core.Supply.OtherSupply.Message.XOtherSupplyUsedError".
                                defaultMessageKey = "Core.Supply.OtherSupply.Message." + FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "112", result).FarmGroupResourceKind.ToString() + "OtherSupplyUsedError";
                            }

                            // During sync the violation goes on the OtherSupplyDescription child
                            // rather than on its FarmGroupId property, and defaultMessageKey is
                            // not used.
                            if (ServiceContextPV.Current != null && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Sync)
                            {
                                // Si une filière est présente dans la base, c'est qu'on peut l'utiliser pour remonter l'erreur de synchro
                                if (!GuidHelper.IsNullOrEmpty(otherSupplyFarmGroupId) && !GuidHelper.IsNullOrEmpty(otherSupply.OtherSupplyDescription.FarmGroupId))
                                {
                                    // Both farm groups are set and they differ, meaning the stored
                                    // record belongs to another farm group than the incoming one.
                                    // This case becomes a sync message with the ActionUsedSupply
                                    // error kind instead of a direct violation.
                                    if (otherSupplyFarmGroupId != otherSupply.OtherSupplyDescription.FarmGroupId)
                                    {
                                        this.SyncOtherSupplyRuleService.AddBusinessSyncMessage(otherSupply, new SyncOtherSupplyMessageParameters()
                                        {
                                            MessageId = "Core.Supply.OtherSupply.Message.GenericOtherSupplySyncMessage",
                                            ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply
                                        }, serviceConnection, result);
                                    }
                                    else
                                    {
                                        // The farm groups match, so the supply is reported with
                                        // the generic usage error.
                                        result.EntitiesRef[otherSupply].PropertiesRef["OtherSupplyDescription"].EntityChildRef[otherSupply.OtherSupplyDescription].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error,
                                            "Core.Supply.OtherSupply.Message.OtherSupplyUsedError",
                                            messageParameters);
                                    }
                                }
                                else
                                {
                                    // One or both farm groups are empty, so no comparison is
                                    // possible and the generic usage error is reported.
                                    result.EntitiesRef[otherSupply].PropertiesRef["OtherSupplyDescription"].EntityChildRef[otherSupply.OtherSupplyDescription].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error,
                                        "Core.Supply.OtherSupply.Message.OtherSupplyUsedError",
                                        messageParameters);
                                }
                            }
                            else
                            {
                                // Outside sync the error goes on the FarmGroupId property, using
                                // the farm-group-specific key or the generic one chosen above.
                                result.EntitiesRef[otherSupply].PropertiesRef["OtherSupplyDescription"].EntityChildRef[otherSupply.OtherSupplyDescription].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error,
                                        defaultMessageKey,
                                        messageParameters);
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // SQL failures are caught here and passed to the entity-aware handler together
                // with the result.
                new SqlDataExceptionHandlerOtherSupply().Analyze(ex, otherSupply, result);
            }

            if (connect == null)
            {
                // Only a connection created by this method is disposed; a borrowed connection
                // belongs to the caller.
                serviceConnection.Dispose();
            }

            return result;
        }
        #endregion CheckRefUse

        #region CheckReferential
        /// <summary>
        /// Permet de vérifier la cohérence avec l'autre prestation reférentielle
        /// </summary>
        /// <param name="otherSupply">L'autre prestation a vérifié</param>
        /// <returns>Retourne les erreurs survenues lors de la vérification</returns>
        public BusinessResult CheckOtherSupplyUnitReferential(Common.Supply.OtherSupply.OtherSupply otherSupply)
        {
            // The argument is checked before the referential test is evaluated.
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");

            BusinessResult result = new BusinessResult();
            string sqlGetReferentialUnit = string.Empty;
            string sqlGetCompanyUnit = string.Empty;

            // Both kinds start as Unknown. If neither lookup finds a row, they compare equal and
            // no violation is added. If only one lookup finds a row, the two kinds differ and a
            // mismatch is reported.
            UnitKinds referentialUnitKind = UnitKinds.Unknown;
            UnitKinds companyUnitKind = UnitKinds.Unknown;
            string referentialValue = string.Empty;
            string companyValue = string.Empty;

            // PVE-9002 : _OtherSupply_ - un symbole d'unité prédéfini ne peut-être saisis alors qu'il est en erreur
            if (otherSupply.SupplyDescription.ReferentialSupplyId.HasValue && otherSupply.SupplyDescription.ReferentialSupplyId != Guid.Empty)
            {
                // Reads the unit kind code of the unit used by the referential supply. The domain
                // parameter for this query comes from the referential-domain helper, not from the
                // current domain.
                sqlGetReferentialUnit = @" SELECT PV.Unit.UnitKindCode
                                                        FROM PV.OtherSupply
                                                            INNER JOIN PV.Supply
                                                            ON PV.OtherSupply.SupplyId = PV.Supply.Id
                                                            INNER JOIN PV.Unit
                                                            ON PV.Supply.UnitId = PV.Unit.Id
                                                        WHERE PV.OtherSupply.SupplyId = @ReferentialSupplyId
                                                        AND PV.OtherSupply.DomainId = @DomainId;";

                // The chosen unit may belong to either the referential domain or the current
                // domain.
                sqlGetCompanyUnit = @"   SELECT PV.Unit.UnitKindCode 
                                                    FROM PV.Unit 
                                                    WHERE PV.Unit.Id = @Id 
                                                    AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId);";

                // Each lookup uses its own connection, which is opened just before the query runs
                // and disposed when its using block ends.
                using (Lanlavik.Progiciel.Data.Connect serviceConnection = new Lanlavik.Progiciel.Data.Connect())
                {

                    using (SqlCommand command = serviceConnection.CreateSqlCommand(sqlGetReferentialUnit))
                    {
                        #region Connect
                        serviceConnection.Open();
                        #endregion

                        #region query execution
                        try
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ReferentialSupplyId", otherSupply.SupplyDescription.ReferentialSupplyId));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            // UnitKindCode is read as a string code and parsed into UnitKinds. A
                            // missing row gives a null scalar, which leaves the kind at Unknown.
                            referentialValue = (string)command.ExecuteScalar();
                            if (referentialValue != null)
                            {
                                referentialUnitKind = EnumHelper.GetValueOfEnum<UnitKinds>(referentialValue);
                            }
                        }
                        #endregion
                        #region exception handling
                        catch (SqlException ex)
                        {
                            // A failure here leaves referentialUnitKind at Unknown, and the
                            // comparison below still runs.
                            new SqlDataExceptionHandlerOtherSupply().Analyze(ex, otherSupply, result);
                        }
                        #endregion
                    }
                }

                using (Lanlavik.Progiciel.Data.Connect serviceConnection = new Lanlavik.Progiciel.Data.Connect())
                {
                    using (SqlCommand command = serviceConnection.CreateSqlCommand(sqlGetCompanyUnit))
                    {
                        #region Connect
                        serviceConnection.Open();
                        #endregion

                        #region query execution
                        try
                        {
                            // Looks up the unit that this supply currently uses.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", otherSupply.SupplyDescription.UnitId));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            companyValue = (string)command.ExecuteScalar();
                            if (companyValue != null)
                            {
                                companyUnitKind = EnumHelper.GetValueOfEnum<UnitKinds>(companyValue);
                            }
                        }
                        #endregion
                        #region exception handling
                        catch (SqlException ex)
                        {
                            // A failure here leaves companyUnitKind at Unknown, and the comparison
                            // below still runs.
                            new SqlDataExceptionHandlerOtherSupply().Analyze(ex, otherSupply, result);
                        }
                        #endregion
                    }
                }

                // Example: the referential supply uses a unit of kind A and this supply a unit of
                // kind B. Both UnitId and ReferentialSupplyId then get the same consistency error,
                // so both fields show the mismatch.
                if (referentialUnitKind != companyUnitKind)
                {
                    result.EntitiesRef[otherSupply].PropertiesRef["SupplyDescription"].EntityChildRef[otherSupply.SupplyDescription].PropertiesRef["UnitId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Supply.OtherSupply.Message.OtherSupplyUnitReferential");
                    result.EntitiesRef[otherSupply].PropertiesRef["SupplyDescription"].EntityChildRef[otherSupply.SupplyDescription].PropertiesRef["ReferentialSupplyId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Supply.OtherSupply.Message.OtherSupplyUnitReferential");
                }
            }

            // If there is no referential supply id, the method returns an empty result without
            // touching the database.
            return result;
        }
        #endregion

        #region CheckUnitForOtherSuppplyKind
        /// <summary>
        /// Permet de vérifier que l'autre prestation a une unité autorisé pour les autres prestations
        /// </summary>
        /// <param name="otherSupply">L'autre prestation a vérifié</param>
        /// <returns>Retourne les erreurs survenues lors de la vérification</returns>
        public BusinessResult CheckOtherSupplyUnitOtherSupplyKind(Common.Supply.OtherSupply.OtherSupply otherSupply)
        {
            // The argument is checked before the supply kind is read.
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");

            BusinessResult result = new BusinessResult();
            string sqlGetUnitRole = string.Empty;

            // SupplyKindId is formatted with the invariant culture and parsed back as SupplyKinds.
            // Only the OtherSupply kind is checked; any other kind returns an empty result.
            if (Data.EnumHelper.GetValueOfEnum<SupplyKinds>(otherSupply.SupplyDescription.SupplyKindId.ToString(CultureInfo.InvariantCulture)) == SupplyKinds.OtherSupply)
            {
                // The unit is found through UnitVisibility rows flagged IsSupplyUsed in either
                // domain. If no such row exists, the scalar is null and no violation is added, so
                // this check never flags a unit without such a row.
                sqlGetUnitRole = @" SELECT 
                                                    PV.Unit.UnitKindCode
                                                FROM
                                                    PV.Unit
                                                    INNER JOIN PV.UnitVisibility
                                                    ON PV.Unit.Id = PV.UnitVisibility.UnitId
                                                WHERE
                                                    PV.UnitVisibility.UnitId = @UnitId
                                                    AND PV.UnitVisibility.IsSupplyUsed = 1
                                                    AND PV.UnitVisibility.DomainId IN (@DomainId, @DomainReferentialId);";

                using (Lanlavik.Progiciel.Data.Connect serviceConnection = new Lanlavik.Progiciel.Data.Connect())
                {
                    using (SqlCommand command = serviceConnection.CreateSqlCommand(sqlGetUnitRole))
                    {
                        #region Connect
                        serviceConnection.Open();
                        #endregion

                        #region query execution
                        try
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", otherSupply.SupplyDescription.UnitId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainReferentialId"));
                            string unitValueString = (string)command.ExecuteScalar();
                            if (unitValueString != null)
                            {
                                UnitKinds unitKind = EnumHelper.GetValueOfEnum<UnitKinds>(unitValueString);
                                // UnitKinds is tested as a bit set: the error is raised unless the
                                // Supply bit is present. A kind that combines Supply with other
                                // bits passes.
                                if ((unitKind & UnitKinds.Supply) != UnitKinds.Supply)
                                {
                                    string[] messageParameters;
                                    // The message takes the supply name as its only parameter.
                                    messageParameters = new string[] { otherSupply.SupplyDescription.Name };
                                    result.EntitiesRef[otherSupply].PropertiesRef["SupplyDescription"].EntityChildRef[otherSupply.SupplyDescription].PropertiesRef["UnitId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Supply.OtherSupply.Message.OtherSupplyUnitError", messageParameters);
                                }
                            }
                        }
                        #endregion
                        #region exception handling
                        catch (SqlException ex)
                        {
                            // On a SQL failure, the handler gets the supply and the result.
                            new SqlDataExceptionHandlerOtherSupply().Analyze(ex, otherSupply, result);
                        }
                        #endregion
                    }
                }
            }
            return result;
        }
        #endregion

        #region CheckOtherSupplyFarmGroupChanged
        /// <summary>
        /// Contrôle si la filière d'une autre prestation a été modifié
        /// </summary>
        /// <param name="otherSupply">L'autre prestation</param>
        /// <returns>Retourne True si la filière a été modifié</returns>
        public BusinessResult<bool> CheckOtherSupplyFarmGroupChanged(Common.Supply.OtherSupply.OtherSupply otherSupply)
        {
            // The argument is checked before the connection is opened.
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");

            // The value starts as false and stays false if the query fails or finds no stored row.
            BusinessResult<bool> result = new BusinessResult<bool>() { Value = false };
            string sqlGetFarmGroup = string.Empty;
            SqlCommand command = null;

            using (Lanlavik.Progiciel.Data.Connect serviceConnection = new Lanlavik.Progiciel.Data.Connect())
            {
                #region Connect
                serviceConnection.Open();
                #endregion

                // Returns 1 when the stored FarmGroupId differs from the incoming one. The two
                // extra OR branches cover NULL, because a plain <> comparison with NULL never
                // evaluates to true. Example: stored NULL and incoming G makes the third branch
                // true. A supply that is not yet saved has no row, so it never counts as changed.
                sqlGetFarmGroup = @"IF EXISTS (SELECT PV.OtherSupply.FarmGroupId
                                                FROM PV.OtherSupply                                                    
                                                WHERE PV.OtherSupply.SupplyId = @SupplyId
                                                  AND PV.OtherSupply.DomainId = @DomainId
                                                  AND ((PV.OtherSupply.FarmGroupId <> @FarmGroupId) OR (PV.OtherSupply.FarmGroupId IS NOT NULL AND @FarmGroupId IS NULL) OR (PV.OtherSupply.FarmGroupId IS NULL AND @FarmGroupId IS NOT NULL)))
                                        SELECT 1
                                     ELSE
                                        SELECT 0;";

                #region query execution
                try
                {
                    using (command = serviceConnection.CreateSqlCommand(sqlGetFarmGroup))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", otherSupply.Id));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The nullable helper is used so that a missing farm group reaches the
                        // query as NULL, which the NULL branches above compare.
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", otherSupply.OtherSupplyDescription.FarmGroupId));

                        if ((int)command.ExecuteScalar() > 0)
                        {
                            result.Value = true;
                        }
                    }
                }
                #endregion
                #region exception handling
                catch (SqlException ex)
                {
                    // This handler overload receives only the result, with no entity to attach the
                    // error to.
                    new SqlDataExceptionHandlerOtherSupply().Analyze(ex, result);
                }
                #endregion
            }
            // Callers read Value. CheckOtherSupply, for example, uses only the boolean and
            // discards any violations recorded here.
            return result;
        }
        #endregion

        #region CheckOtherSupply
        /// <summary>
        /// Fonction pour vérifier les infos attachées à une autre prestation
        /// </summary>
        /// <param name="otherSupply">L'autre prestation à vérifier</param>
        /// <param name="otherSupplyInfoLevels">Les catégories d'infos à tester</param>
        /// <param name="isWarningTestNeeded">Effectué ou non les tests de type Warning</param>
        /// <returns>Retourne les erreurs survenues lors de la vérification</returns>
        public BusinessResult CheckOtherSupply(Common.Supply.OtherSupply.OtherSupply otherSupply, OtherSupplyInfoLevels otherSupplyInfoLevels, bool isWarningTestNeeded)
        {
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");
            BusinessResult result = new BusinessResult();

            // The database name-uniqueness check runs every time, whatever levels are requested.
            BusinessResult subResult = CheckOtherSupplyUnicity(otherSupply, isWarningTestNeeded);
            result.Merge(subResult);

            // The farm-group-change check runs only when the FarmGroup flag is set in the
            // requested levels. A change becomes a Right error on FarmGroupId.
            if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.FarmGroup) == OtherSupplyInfoLevels.FarmGroup)
            {
                if (this.CheckOtherSupplyFarmGroupChanged(otherSupply).Value)
                {
                    result.EntitiesRef[otherSupply].PropertiesRef["OtherSupplyDescription"].EntityChildRef[otherSupply.OtherSupplyDescription].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Right, BusinessViolationLevel.Error, "Core.Supply.Message.FarmGroupChangeError");
                }
            }

            // The remaining checks run unconditionally. Each result is merged, so all violations
            // are gathered instead of stopping at the first one.
            subResult = this.CheckOtherSupplyUnitReferential(otherSupply);
            result.Merge(subResult);

            subResult = this.CheckOtherSupplyUnitOtherSupplyKind(otherSupply);
            result.Merge(subResult);

            // The inherited supply-level checks run last.
            subResult = CheckSupply(otherSupply);
            result.Merge(subResult);

            return result;
        }
        #endregion

        #region CheckLinkedData
        /// <summary>
        /// Permet de vérifier les liens sur des données issues de la synchro
        /// </summary>
        /// <param name="otherSupplies">Une collection d'autres prestations à vérifier</param>
        /// <returns>Retourne les erreurs survenues lors de la vérification</returns>
        public BusinessResult CheckLinkedData(OtherSupplyCollection otherSupplies)
        {
            // The argument is checked before the sync context is consulted.
            ParameterHelper.CheckNullParameter(otherSupplies, "otherSupplies");
            BusinessResult result = new BusinessResult();

            // Outside synchronization, or for an empty collection, nothing is checked and the
            // result stays empty.
            if (otherSupplies.Any() && IsSynchronizing)
            {
                // For each supply, passes the UnitId selector, the PV.Unit table with its Id
                // column, the Accountability data kind, the unit sync message key and the
                // DescriptionDataDeleted error kind to the shared sync service, which writes into
                // result.
                this.SyncOtherSupplyRuleService.CheckExistingData(
                    otherSupplies,
                    otherSupply => otherSupply.SupplyDescription.UnitId,
                    new SyncOtherSupplyMessageParameters()
                    {
                        MessageId = "Core.Supply.OtherSupply.Message.OtherSupplyUnitSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    },
                    "PV.Unit", "Id", DataKinds.Accountability, null, result
                    );

                // The same call for FarmGroupId against PV.FarmGroup.Id, using the short sync
                // message and the overload without a data kind.
                this.SyncOtherSupplyRuleService.CheckExistingData(
                    otherSupplies,
                    otherSupply => otherSupply.OtherSupplyDescription.FarmGroupId,
                    new SyncOtherSupplyMessageParameters()
                    {
                        MessageId = "Core.Supply.OtherSupply.Message.ShortOtherSupplySyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    },
                    "PV.FarmGroup", "Id", result
                    );
            }

            // Holds the violations and messages collected by the sync service, or nothing at all
            // when not synchronizing.
            return result;
        }
        #endregion CheckLinkedData

        #region CheckUnicity
        /// <summary>
        /// Permet de vérifier la cohérence avec d'autres prestations
        /// </summary>
        /// <param name="otherSupplies">Les autres prestations à vérifier</param>
        /// <param name="isWarningTestNeeded">Effectué ou non les tests de type Warning</param>
        /// <returns>Retourne les erreurs survenues lors de la vérification</returns>
        public BusinessResult CheckUnicity(OtherSupplyCollection otherSupplies, bool isWarningTestNeeded)
        {
            // Both arguments are checked before the loop.
            ParameterHelper.CheckNullParameter(otherSupplies, "otherSupplies");
            ParameterHelper.CheckNullParameter(isWarningTestNeeded, "isWarningTestNeeded");
            BusinessResult result = new BusinessResult();

            // Each supply is checked against the database on its own. Unlike the enumerable
            // overload, this loop does not compare the supplies with each other.
            foreach (Common.Supply.OtherSupply.OtherSupply otherSupply in otherSupplies)
            {
                result.Merge(this.CheckOtherSupplyUnicity(otherSupply, isWarningTestNeeded));
            }

            return result;
        }
        #endregion CheckUnicity

        #region OtherSupply Unicity
        /// <summary>
        /// Permet de vérifier l'unicité des autres prestations sur le nom
        /// </summary>
        /// <param name="otherSupplies">Les autres prestations à vérifier</param>
        /// <returns>Retourne les erreurs survenues lors de la vérification</returns>
        public BusinessResult CheckOtherSupplyUnicity(IEnumerable<Common.Supply.OtherSupply.OtherSupply> otherSupplies)
        {
            // Starts with an empty result that collects both in-memory and database violations.
            BusinessResult result = new BusinessResult();

            // A null or empty sequence returns an empty result.
            if (otherSupplies.IsNullOrEmpty())
            {
                return result;
            }

            // Groups the supplies by upper-invariant name and farm group, with a null name treated
            // as empty. Only the first supply of each group with two or more members is flagged.
            // Example: "Fuel" and "FUEL" in farm group G form one group of two, so only the first
            // is flagged. The same names in different farm groups form separate groups and are not
            // flagged.
            IEnumerable<Common.Supply.OtherSupply.OtherSupply> otherSupplyErrors = otherSupplies.GroupBy(s => new { Name = (s.SupplyDescription.Name ?? string.Empty).ToUpper(CultureInfo.InvariantCulture), s.OtherSupplyDescription.FarmGroupId })
                            .Where(g => g.Count() > 1)
                            .Select(g => g.First())
                            .ToList();

            // On vérifie si l'autre prestation existe plusieurs fois
            foreach (Common.Supply.OtherSupply.OtherSupply otherSupply in otherSupplyErrors)
            {
                // The error goes on the Name property, with the supply's own name as the message
                // parameter.
                result.EntitiesRef[otherSupply].PropertiesRef["SupplyDescription"].EntityChildRef[otherSupply.SupplyDescription].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.Supply.OtherSupply.Message.OtherSupplyUnicityError", new object[] { otherSupply.SupplyDescription.Name });
            }

            // On vérifie les autres prestations existantes en base
            foreach (Common.Supply.OtherSupply.OtherSupply otherSupply in otherSupplies)
            {
                // Each supply is then checked against the database with the warning test turned
                // off, so this overload never adds the Validation-level warning.
                result.Merge(this.CheckOtherSupplyUnicity(otherSupply, false));
            }

            return result;
        }

        /// <summary>
        /// Vérifie l'unicité d'une autre prestation avec les autres prestations présentes en base
        /// </summary>
        /// <param name="otherSupply">Autre prestation à vérifier</param>
        /// <param name="isWarningTestNeeded">Effectué ou non les tests de type Warning</param>
        /// <returns>Retourne les erreurs survenues lors de la vérification</returns>
        public BusinessResult CheckOtherSupplyUnicity(Common.Supply.OtherSupply.OtherSupply otherSupply, bool isWarningTestNeeded)
        {
            // The argument is checked before the rights are loaded.
            ParameterHelper.CheckNullParameter(otherSupply, "otherSupply");
            BusinessResult result = new BusinessResult();
            Lanlavik.Progiciel.Data.Connect serviceConnection;
            string sqlGetFarmGroup = string.Empty;
            string sqlCheckUnicity = string.Empty;
            string sqlCheckUnicityWarning = string.Empty;
            string farmGroupName = string.Empty;

            // Rulesobjects check
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, result, false);
            // The rights functions load without a connection. Any violation from that step ends
            // the check early, because the checks below need the function manager.
            if (result.HasViolations())
            {
                return result;
            }

            // Objects check
            if (string.IsNullOrEmpty(otherSupply.SupplyDescription.Name))
            {
                return result;
            }

            // Fetches the display name of the supply's farm group in the current domain, used to
            // make the error message more specific.
            sqlGetFarmGroup = @"  SELECT PV.FarmGroup.Name AS FarmGroupName  
                                                FROM PV.FarmGroup
                                                WHERE PV.FarmGroup.Id = @FarmGroupId 
                                                AND PV.FarmGroup.DomainId = @DomainId;";

            #region OtherSupplyName unicity test
            // The base query matches the same name in the domain and excludes the supply itself. A
            // farm-group clause is added next, so names clash only inside the same farm group, or
            // among supplies that have no farm group.
            sqlCheckUnicity = @"IF EXISTS (SELECT PV.Supply.Id
                                                FROM 
                                                     PV.OtherSupply 
                                                     INNER JOIN PV.Supply
                                                     ON PV.OtherSupply.SupplyId = PV.Supply.Id
                                                WHERE 
                                                     PV.Supply.Name = @Name
                                                     AND PV.OtherSupply.DomainId = @DomainId
                                                     AND PV.OtherSupply.SupplyId <> @SupplyId";
            if (!GuidHelper.IsNullOrEmpty(otherSupply.OtherSupplyDescription.FarmGroupId))
            {
                // Example: "Fuel" in farm group G clashes only with another "Fuel" in G. A "Fuel"
                // with no farm group is left to the warning query.
                sqlCheckUnicity += " AND PV.OtherSupply.FarmGroupId = @FarmGroupId";
            }
            else
            {
                // With no farm group, only supplies whose farm group is also NULL count as
                // duplicates.
                sqlCheckUnicity += " AND PV.OtherSupply.FarmGroupId IS NULL";
            }
            sqlCheckUnicity += @"   )
                                                SELECT 1
                                              ELSE
                                                SELECT 0;";
            #endregion
            #region OtherSupplyName unicity test warning
            // Built only when a farm group is set. It looks for the same name among supplies that
            // have no farm group. The warning step below runs under the same condition, so it
            // never executes an empty query.
            if (!GuidHelper.IsNullOrEmpty(otherSupply.OtherSupplyDescription.FarmGroupId))
            {
                sqlCheckUnicityWarning = @"   IF EXISTS ( SELECT PV.Supply.Id
                                                                            FROM PV.OtherSupply 
                                                                                INNER JOIN PV.Supply
                                                                                ON PV.OtherSupply.SupplyId = PV.Supply.Id
                                                                            WHERE PV.Supply.Name = @Name
                                                                            AND PV.OtherSupply.DomainId = @DomainId
                                                                            AND PV.OtherSupply.SupplyId <> @SupplyId
                                                                            AND PV.OtherSupply.FarmGroupId IS NULL)
                                                                    SELECT 1
                                                                ELSE
                                                                    SELECT 0;";
            }
            #endregion

            // Gestion de la multi filière pour l'unicité en base
            using (serviceConnection = new Lanlavik.Progiciel.Data.Connect())
            {
                try
                {
                    #region Connect
                    serviceConnection.Open();
                    #endregion

                    #region query execution (sometimes first)
                    //Lorsqu'on est en multi filière, on veut le nom de la filière présente en base pour faire un message plus précis si nécessaire
                    if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Multi && !GuidHelper.IsNullOrEmpty(otherSupply.OtherSupplyDescription.FarmGroupId))
                    {
                        using (SqlCommand command = serviceConnection.CreateSqlCommand(sqlGetFarmGroup))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", otherSupply.OtherSupplyDescription.FarmGroupId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // A missing farm group row gives a null scalar, which leads to the
                            // generic message below.
                            farmGroupName = (string)command.ExecuteScalar();
                        }
                    }

                    using (SqlCommand commandSupply = serviceConnection.CreateSqlCommand(sqlCheckUnicity))
                    {
                        commandSupply.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", otherSupply.SupplyDescription.Name, false));
                        commandSupply.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        commandSupply.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", otherSupply.Id));

                        // The parameter is bound whenever the value is present, which covers every
                        // case where the SQL refers to @FarmGroupId.
                        if (otherSupply.OtherSupplyDescription.FarmGroupId.HasValue)
                        {
                            commandSupply.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", otherSupply.OtherSupplyDescription.FarmGroupId));
                        }

                        // The scalar is the integer literal 1 or 0 selected by the IF EXISTS
                        // query.
                        if ((int)commandSupply.ExecuteScalar() > 0)
                        {
                            string[] messageParameters;
                            // When a farm group name was found, the key takes the farm-group
                            // resource kind and the message gets the supply name and the farm
                            // group name.
                            if (!string.IsNullOrEmpty(farmGroupName))
                            {
                                messageParameters = new string[2] { otherSupply.SupplyDescription.Name, farmGroupName };
                                result.EntitiesRef[otherSupply].PropertiesRef["SupplyDescription"].EntityChildRef[otherSupply.SupplyDescription].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error,
                                    "Core.Supply.OtherSupply.Message." + FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "112", result).FarmGroupResourceKind.ToString() + "OtherSupplyUnicityError",
                                    messageParameters);
                            }
                            else
                            {
                                // Without a farm group name, the generic key with only the supply
                                // name is used.
                                messageParameters = new string[1] { otherSupply.SupplyDescription.Name };
                                result.EntitiesRef[otherSupply].PropertiesRef["SupplyDescription"].EntityChildRef[otherSupply.SupplyDescription].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error,
                                    "Core.Supply.OtherSupply.Message.OtherSupplyUnicityError",
                                    messageParameters);
                            }
                        }
                    }
                    #endregion

                    #region warning possibility
                    //Lorsqu'on est en multi filière et que la filière de l'autre prestation a été renseigné, on veut pouvoir renseigner une autre prestation
                    //via un popup lorsqu'une autre autre prestation de même nom (sur toutes les autres prestations) est revoyée.
                    bool canCreateGenerateMessageError = !result.HasViolations() & isWarningTestNeeded && functionManager.GetFunction("111") != null && functionManager.GetFunction("111").RightType != RightType.Unauthorized && !GuidHelper.IsNullOrEmpty(otherSupply.OtherSupplyDescription.FarmGroupId);
                    if (canCreateGenerateMessageError)
                    {
                        using (SqlCommand commandSupply = serviceConnection.CreateSqlCommand(sqlCheckUnicityWarning))
                        {
                            commandSupply.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            commandSupply.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", otherSupply.SupplyDescription.Name, false));
                            commandSupply.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", otherSupply.Id));

                            if ((int)commandSupply.ExecuteScalar() > 0)
                            {
                                // A same-named supply without a farm group raises a
                                // Validation-level violation rather than an Error.
                                result.EntitiesRef[otherSupply].PropertiesRef["SupplyDescription"].EntityChildRef[otherSupply.SupplyDescription].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Validation, "Core.Supply.OtherSupply.Message.OtherSupplyUnicityWarning");
                            }
                        }
                    }
                    #endregion
                }
                #region exception handling
                catch (SqlException ex)
                {
                    // SQL failures from any of the three queries end up here, and the violations
                    // recorded before the failure are kept.
                    new SqlDataExceptionHandlerOtherSupply().Analyze(ex, otherSupply, result);
                }
                #endregion
            }
            return result;
        }
        #endregion OtherSupply Unicity

        #region SetUnicity
        /// <summary>
        /// Permet de rendre les autres prestations unique en base de données en calculant les nouveaux noms
        /// </summary>
        /// <param name="otherSupplies">Les autres prestations à rendre unique</param>
        /// <param name="dbOtherSupplies">Les autres prestations présentes dans la base</param>
        /// <returns>La liste d'erreurs</returns>
        public BusinessResult SetUnicity(Common.Supply.OtherSupply.OtherSupplyCollection otherSupplies, Common.Supply.OtherSupply.OtherSupplyCollection dbOtherSupplies)
        {
            // A null or empty input returns at once, before dbOtherSupplies is checked.
            if (otherSupplies.IsNullOrEmpty())
            {
                return new BusinessResult();
            }

            // dbOtherSupplies is required only when there is something to rename.
            ParameterHelper.CheckNullParameter(dbOtherSupplies, "dbOtherSupplies");

            CommonRule commonRule = new CommonRule();
            HashSet<string> usedNames = new HashSet<string>();
            BusinessResult result = new BusinessResult();

            // PM2 : Il peut arriver d'avoir besoin du nom de l'autre prestation pour la filière. Mais dans les faits on en a pas besoin
            if (otherSupplies.First().OtherSupplyDescription != null && !GuidHelper.IsNullOrEmpty(otherSupplies.First().OtherSupplyDescription.FarmGroupId))
            {
                BusinessResult<HashSet<string>> getOtherSupplyNamesResult = OtherSupplyHelperService.GetOtherSupplyNames(new HashSet<Guid>() { otherSupplies.First().OtherSupplyDescription.FarmGroupId.Value });
                result.Merge(getOtherSupplyNamesResult);
                usedNames = getOtherSupplyNamesResult.Value;
            }

            // The names of the existing database supplies are added. The HashSet uses the default
            // string comparer, which compares case-sensitively.
            usedNames.UnionWith(dbOtherSupplies.Select(item => item.SupplyDescription.Name));

            foreach (Common.Supply.OtherSupply.OtherSupply otherSupply in otherSupplies)
            {
                // FindAvailableName picks a name not in usedNames. Adding each result before the
                // next supply is handled keeps names unique within the batch. Example: two
                // incoming supplies both named N. If the first receives an alternative N', then N'
                // is added, so the second cannot also receive N'. The collection's order therefore
                // decides who gets which name.
                otherSupply.SupplyDescription.Name = commonRule.FindAvailableName(otherSupply.SupplyDescription.Name, usedNames.Select(item => item));
                usedNames.Add(otherSupply.SupplyDescription.Name);
            }

            // The supplies are renamed in place. The result carries only violations merged from
            // the name lookup.
            return result;
        }
        #endregion CheckUnicity
    }
}
