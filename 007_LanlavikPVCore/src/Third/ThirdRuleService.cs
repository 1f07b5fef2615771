/*
 * Decides whether thirds may lose a kind flag or be removed, by asking the database whether
 * records of the current domain still reference them. Kind checks walk TThird lists on their own
 * connection. For each third whose flag is now cleared, they run a script that returns 1 only when
 * the kind is still stored and the third is used. Hits become sync messages through the shared
 * SyncExternalThirdRuleService for external thirds during synchronisation, and warnings or errors
 * otherwise. Usage checks send id sets as a table-valued parameter on the caller's connection,
 * mark each id found as Denied and return the found ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using System.Transactions;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Third.ExternalThird;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Generic over the concrete third type. The new() constraint lets the usage checks build a
    /// bare TThird that carries only a returned id; that object then stands for the third when a
    /// violation is attached in BusinessResult.EntitiesRef. The kind checks read
    /// ThirdDescription.ThirdKind on every third they query, so a third with a description must
    /// also have a kind.
    /// </summary>
    public class ThirdRuleService<TThird> where TThird : global::Lanlavik.PV.Common.Third.Third, new()
    {
        /// <summary>
        /// Backing field for the lazily created synchronisation rule service. There is one instance
        /// per ThirdRuleService, so every check of this instance reads IsSynchronizing from, and
        /// posts sync messages to, the same object.
        /// </summary>
        private global::Lanlavik.PV.Core.Third.ExternalThird.SyncExternalThirdRuleService _syncExternalThirdRuleService;
        /// <summary>
        /// Message resource id with two uses: it is the sync message, and it is also the plain
        /// error text when an external equipment supplier that is still used in maintenance loses
        /// that kind.
        /// </summary>
        private const string EquipmentMaintenanceSupplierChangedKindMessageId = "Core.Third.ExternalThird.Message.EquipmentSupplierExternalThirdUsedError";
        /// <summary>
        /// Same two uses as the constant above, for external thirds that lose the service provider
        /// kind while they are still used in actions.
        /// </summary>
        private const string ServiceProviderKindMessageId = "Core.Third.ExternalThird.Message.ServiceProviderUsedError";

        /// <summary>
        /// Created on first read. Every caller tests "is ExternalThird" before it reads
        /// IsSynchronizing, and &amp;&amp; short-circuits, so a run that meets no used external
        /// third never creates the instance.
        /// </summary>
        public global::Lanlavik.PV.Core.Third.ExternalThird.SyncExternalThirdRuleService SyncExternalThirdRuleService
        {
            get
            {
                if (_syncExternalThirdRuleService is null)
                {
                    _syncExternalThirdRuleService = new global::Lanlavik.PV.Core.Third.ExternalThird.SyncExternalThirdRuleService();
                }

                return _syncExternalThirdRuleService;
            }
        }

        /// <summary>
        /// Walks the list on one connection. A third is queried only when its work provider flag is
        /// now false. It is reported only when the database still stores the work provider kind for
        /// it and ActionSupport_Third references it in the current domain. Null entries and thirds
        /// without a description are skipped, and an empty list opens the connection but runs
        /// nothing. Findings go into the caller's businessResult at Warning level.
        /// </summary>
        public void CheckWorkProviderKind(List<TThird> workProviders, string errorResource, BusinessResult businessResult)
        {
            // A null list fails here, before any connection is opened.
            ParameterHelper.CheckNullParameter(workProviders, nameof(workProviders));

            // The outer test reads the kind as stored before the pending save, and the inner test
            // looks for usage. Every branch ends in a SELECT, so ExecuteScalar always gets 0 or 1.
            // Example: a third saved as work provider, unticked now and linked to two
            // interventions, gives 1. The same third never saved as work provider gives 0, however
            // often it is used.
            const string query = @"-- on regarde si le tiers était flagué Prestataires de travaux
                                        IF EXISTS (
                                            SELECT ThirdId
                                            FROM PV.Third_ThirdKind
                                            WHERE PV.Third_ThirdKind.ThirdId = @thirdId
                                            AND PV.Third_ThirdKind.ThirdKindId = @thirdKindId)
                                            BEGIN
                                                -- on regarde si ce tiers est utilisé dans les interventions
                                                IF EXISTS (
                                                    SELECT ThirdId
                                                    FROM PV.ActionSupport_Third
                                                    WHERE PV.ActionSupport_Third.ThirdId = @thirdId
                                                    AND PV.ActionSupport_Third.DomainId = @DomainId
                                                )
                                                    SELECT 1;
                                                ELSE
                                                    SELECT 0;
                                            END
                                        ELSE
                                        SELECT 0;";

            // The connection is opened once for the whole list and disposed after it. It is also
            // handed to AddBusinessSyncMessage, so sync messages go through the same connection.
            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                foreach (var workProvider in workProviders)
                {
                    // pour chaque on regarde si il a été utilisé
                    if (workProvider is not null && workProvider.ThirdDescription is not null)
                    {
                        // for the third with workprovider kind
                        if (!workProvider.ThirdDescription.ThirdKind.IsWorkProvider)
                        {
                            // A new command is built and disposed for each third. The Clear call
                            // on its fresh parameter collection leaves the three parameters below
                            // as the only ones present.
                            using (SqlCommand command = connect.CreateSqlCommand(query))
                            {
                                // Provide the query string with a parameter placeholder.
                                command.Parameters.Clear();
                                // DomainId comes from SqlQueryService and scopes the usage test to
                                // the current domain. The kind id is the integer form of the
                                // string value attached to ThirdKinds.WorkProvider, and
                                // Convert.ToInt32 throws if that string is not numeric.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@thirdId", workProvider.Id));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@thirdKindId", Convert.ToInt32(global::Lanlavik.PV.Common.Third.ThirdKinds.WorkProvider.StringValueOf())));
                                // Parses the text form of the scalar. The script only yields 0 or
                                // 1, and any value above zero counts as used.
                                int workProviderThirdResultExec = int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (workProviderThirdResultExec > 0)
                                {
                                    // An external third checked during a synchronisation gets a
                                    // sync message with the generic used-third message id and the
                                    // UsedThirdKind error kind, and errorResource is not used.
                                    // Every other case, including external thirds outside a
                                    // synchronisation, gets the warning below.
                                    if (workProvider is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird && SyncExternalThirdRuleService.IsSynchronizing)
                                    {
                                        SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                            workProvider as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                            new SyncExternalThirdMessageParameters { MessageId = "Core.Third.ExternalThird.Message.UsedExternalThirdSyncMessage", ErrorKind = global::Lanlavik.Data.BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                            connect,
                                            businessResult);
                                    }
                                    else
                                    {
                                        // The violation sits on the nested path third,
                                        // ThirdDescription, ThirdKind, IsWorkProvider, so it
                                        // points at the flag itself. Its level is Warning, while
                                        // the id-based checks further down add Denied violations.
                                        businessResult.EntitiesRef[workProvider].PropertiesRef[nameof(ThirdDescription)].EntityChildRef[workProvider.ThirdDescription].PropertiesRef[nameof(ThirdDescription.ThirdKind)].EntityChildRef[workProvider.ThirdDescription.ThirdKind].PropertiesRef[nameof(ThirdKind.IsWorkProvider)].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning, errorResource);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow and rules as CheckWorkProviderKind, but here usage means a row in
        /// FarmLaborTeamComposition for the current domain. The null-conditional test skips null
        /// entries and thirds without a description, just like the two-part test there.
        /// </summary>
        public void CheckFarmLaborTeamWorkProviderKind(List<TThird> workProviders, string errorResource, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(workProviders, nameof(workProviders));

            // Each SELECT reads a single table that has a ThirdId column, so the unqualified names
            // are unambiguous. The script returns 1 only when the work provider kind is stored and
            // the third appears in a labour team composition.
            const string query = @"-- on regarde si le tiers était flagué Prestataires de travaux
                                    IF EXISTS (
                                        SELECT ThirdId
                                        FROM PV.Third_ThirdKind
                                        WHERE ThirdId = @thirdId AND ThirdKindId = @thirdKindId)
                                        BEGIN
                                            -- on regarde si ce tiers est utilisé dans les équipes de mains-d'oeuvre
                                            IF EXISTS (
                                                SELECT ThirdId
                                                FROM PV.FarmLaborTeamComposition
                                                WHERE ThirdId = @thirdId AND DomainId = @DomainId
                                            )
                                                SELECT 1;
                                            ELSE
                                                SELECT 0;
                                        END
                                    ELSE
                                    SELECT 0;";

            // As in the work provider check, one connection serves the whole loop and any sync
            // messages.
            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                foreach (var workProvider in workProviders)
                {
                    // pour chaque on regarde si il a été utilisé
                    if (workProvider?.ThirdDescription is not null)
                    {
                        //for the third with workprovider kind
                        if (!workProvider.ThirdDescription.ThirdKind.IsWorkProvider)
                        {
                            using (var command = connect.CreateSqlCommand(query))
                            {
                                // Provide the query string with a parameter placeholder.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@thirdId", workProvider.Id));
                                // The kind id is the numeric form of ThirdKinds.WorkProvider, the
                                // same kind as in CheckWorkProviderKind.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@thirdKindId", Convert.ToInt32(ThirdKinds.WorkProvider.StringValueOf())));
                                int workProviderThirdResultExec = int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (workProviderThirdResultExec > 0)
                                {
                                    if (workProvider is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird && SyncExternalThirdRuleService.IsSynchronizing)
                                    {
                                        SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                            workProvider as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                            new SyncExternalThirdMessageParameters { MessageId = "Core.Third.ExternalThird.Message.UsedExternalThirdSyncMessage", ErrorKind = global::Lanlavik.Data.BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                            connect,
                                            businessResult);
                                    }
                                    else
                                    {
                                        // The warning is placed on the same IsWorkProvider path,
                                        // with the caller's errorResource as text.
                                        businessResult.EntitiesRef[workProvider].PropertiesRef[nameof(ThirdDescription)].EntityChildRef[workProvider.ThirdDescription].PropertiesRef[nameof(ThirdDescription.ThirdKind)].EntityChildRef[workProvider.ThirdDescription.ThirdKind].PropertiesRef[nameof(ThirdKind.IsWorkProvider)].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning, errorResource);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Laboratory variant. A third is queried when IsLaboratory is now false. It is reported
        /// when the Laboratory kind is stored and PV.SoilAnalysis names the third as LaboratoryId
        /// in the current domain. Reports land on the IsLaboratory path at Warning level, in the
        /// caller's businessResult.
        /// </summary>
        protected void CheckLaboratoryKind(List<TThird> laboratories, string errorResource, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(laboratories, nameof(laboratories));

            // The alias "as ThirdId" only names the column. EXISTS ignores column names, so the
            // script still yields 0 or 1.
            const string query = @"-- on regarde si le tiers était flagué Laboratoire
                                        IF EXISTS (
                                            SELECT ThirdId
                                            FROM PV.Third_ThirdKind
                                            WHERE PV.Third_ThirdKind.ThirdId = @thirdId
                                            AND PV.Third_ThirdKind.ThirdKindId = @thirdKindId)
                                            BEGIN
                                                -- on regarde si ce tiers est utilisé dans les analyses de sol
                                                IF EXISTS (
                                                        SELECT PV.SoilAnalysis.LaboratoryId as ThirdId
                                                        FROM PV.SoilAnalysis
                                                        WHERE PV.SoilAnalysis.LaboratoryId = @thirdId
                                                        AND PV.SoilAnalysis.DomainId = @DomainId
                                                )
                                                    SELECT 1;
                                                ELSE
                                                    SELECT 0;
                                            END
                                        ELSE
                                        SELECT 0;";

            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                foreach (var laboratory in laboratories)
                {
                    // pour chaque on regarde si il a été utilisé
                    if (laboratory is not null && laboratory.ThirdDescription is not null)
                    {
                        //for the third with laboratory kind
                        if (!laboratory.ThirdDescription.ThirdKind.IsLaboratory)
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(query))
                            {
                                // Provide the query string with a parameter placeholder.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@thirdId", laboratory.Id));
                                // The kind id is the numeric form of ThirdKinds.Laboratory,
                                // converted the same way as for work providers.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@thirdKindId", Convert.ToInt32(global::Lanlavik.PV.Common.Third.ThirdKinds.Laboratory.StringValueOf())));
                                int laboratoryThirdResultExec = int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (laboratoryThirdResultExec > 0)
                                {
                                    // External thirds during synchronisation get the generic
                                    // used-third sync message; everything else gets the warning
                                    // below.
                                    if (laboratory is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird && SyncExternalThirdRuleService.IsSynchronizing)
                                    {
                                        SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                            laboratory as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                            new SyncExternalThirdMessageParameters { MessageId = "Core.Third.ExternalThird.Message.UsedExternalThirdSyncMessage", ErrorKind = global::Lanlavik.Data.BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                            connect,
                                            businessResult);
                                    }
                                    else
                                    {
                                        businessResult.EntitiesRef[laboratory].PropertiesRef[nameof(ThirdDescription)].EntityChildRef[laboratory.ThirdDescription].PropertiesRef[nameof(ThirdDescription.ThirdKind)].EntityChildRef[laboratory.ThirdDescription.ThirdKind].PropertiesRef[nameof(ThirdKind.IsLaboratory)].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning, errorResource);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Client variant with caller-chosen storage: the caller names the table and the column
        /// that holds the third id. The method builds and returns its own BusinessResult instead of
        /// taking one. Reported thirds get an error bound to IsClient through AddError. External
        /// thirds during synchronisation get a sync message in the same result.
        /// </summary>
        protected BusinessResult CheckClientKind(List<TThird> thirds, string tableName, string columnName, string errorResource)
        {
            var businessResult = new BusinessResult();

            // Table and column names cannot be SQL parameters, so they are validated before being
            // formatted into the script. A failing name throws ArgumentException before any
            // connection is opened.
            if (!IsSafeSqlIdentifier(tableName) || !IsSafeSqlIdentifier(columnName))
            {
                throw new ArgumentException("Invalid table or column name.");
            }

            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // {0} takes the table and {1} the column, and the table must also have a DomainId
                // column. Example: "PV.SupplyEntry" with "ThirdId" gives SELECT
                // PV.SupplyEntry.ThirdId FROM PV.SupplyEntry WHERE PV.SupplyEntry.ThirdId =
                // @ThirdId AND PV.SupplyEntry.DomainId = @DomainId.
                const string query = @"
IF EXISTS (
    SELECT ThirdId
    FROM PV.Third_ThirdKind
    WHERE PV.Third_ThirdKind.ThirdId = @ThirdId
    AND PV.Third_ThirdKind.ThirdKindId = @ThirdKindId)
    BEGIN
        IF EXISTS (
                SELECT {0}.{1}
                FROM {0}
                WHERE {0}.{1} = @ThirdId
                AND {0}.DomainId = @DomainId
        )
            SELECT 1;
        ELSE
            SELECT 0;
    END
ELSE
SELECT 0;";

                // Formatted once, outside the loop, because only the parameter values change from
                // one third to the next.
                var queryFormated = string.Format(CultureInfo.InvariantCulture, query, tableName, columnName);

                foreach (var third in thirds)
                {
                    // pour chaque on regarde si il a été utilisé
                    if (third is not null && third.ThirdDescription is not null)
                    {
                        //for the third with client kind
                        if (!third.ThirdDescription.ThirdKind.IsClient)
                        {
                            using (var command = connect.CreateSqlCommand(queryFormated))
                            {
                                // Provide the query string with a parameter placeholder.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", third.Id));
                                // The kind id is the numeric form of ThirdKinds.Client, parsed
                                // with the invariant culture.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId",
                                                                                          Convert.ToInt32(ThirdKinds.Client.StringValueOf(), CultureInfo.InvariantCulture)));
                                int clientThirdResult = int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (clientThirdResult > 0)
                                {
                                    if (third is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird && SyncExternalThirdRuleService.IsSynchronizing)
                                    {
                                        SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                            third as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                            new SyncExternalThirdMessageParameters { MessageId = "Core.Third.ExternalThird.Message.UsedExternalThirdSyncMessage", ErrorKind = global::Lanlavik.Data.BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                            connect,
                                            businessResult);
                                    }
                                    else
                                    {
                                        // The lambda names the IsClient property, so the error is
                                        // bound to that flag. It captures the foreach variable,
                                        // which C# scopes per iteration, so each error refers to
                                        // its own third.
                                        businessResult.AddError(() => third.ThirdDescription.ThirdKind.IsClient, BusinessErrorKindsPV.EntityRef.UsingError, errorResource);
                                    }
                                }
                            }
                        }
                    }
                }

                // Returned from inside the using block, so the connection is disposed after the
                // result is built.
                return businessResult;
            }
        }

        /// <summary>
        /// Accepts only strings made entirely of word characters (letters, digits, underscore),
        /// dots and square brackets, and the + requires at least one character. Examples:
        /// "PV.SupplyEntry" and "[PV].[SupplyEntry]" pass. An empty string fails, "PV.Supply Entry"
        /// fails on the space, and null fails before the regex runs.
        /// </summary>
        private static bool IsSafeSqlIdentifier(string name)
        {
            return name is not null && Regex.IsMatch(name, @"^[\w.\[\]]+$");
        }

        /// <summary>
        /// Owner variant. A third is queried when IsOwner is now false. It is reported when the
        /// Owner kind is stored and PV.CadastralPlot names the third as OwnerId in the current
        /// domain. The method builds and returns its own BusinessResult, and plain reports are
        /// errors bound to IsOwner.
        /// </summary>
        protected BusinessResult CheckOwnerKind(List<TThird> owners, string errorResource)
        {
            ParameterHelper.CheckNullParameter(owners, nameof(owners));

            var businessResult = new BusinessResult();
            const string query = @"-- on regarde si le tiers était flagué Propriétaire
                                        IF EXISTS (
                                            SELECT ThirdId
                                            FROM PV.Third_ThirdKind
                                            WHERE PV.Third_ThirdKind.ThirdId = @ThirdId
                                            AND PV.Third_ThirdKind.ThirdKindId = @ThirdKindId)
                                            BEGIN
                                                -- on regarde si ce tiers est utilisé dans les parcelles cadastrales
                                                IF EXISTS (
                                                        SELECT PV.CadastralPlot.OwnerId as ThirdId
                                                        FROM PV.CadastralPlot
                                                        WHERE PV.CadastralPlot.OwnerId = @ThirdId
                                                        AND PV.CadastralPlot.DomainId = @DomainId
                                                )
                                                    SELECT 1;
                                                ELSE
                                                    SELECT 0;
                                            END
                                        ELSE
                                        SELECT 0;";

            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                // One open connection serves every owner in the list and any sync message.
                connect.Open();
                foreach (var owner in owners)
                {
                    // pour chaque on regarde si il a été utilisé
                    if (owner is not null && owner.ThirdDescription is not null)
                    {
                        //for the third with owner kind
                        if (!owner.ThirdDescription.ThirdKind.IsOwner)
                        {
                            using (var command = connect.CreateSqlCommand(query))
                            {
                                // Provide the query string with a parameter placeholder.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", owner.Id));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId",
                                                                                          Convert.ToInt32(ThirdKinds.Owner.StringValueOf(), CultureInfo.InvariantCulture)));
                                int ownerThirdResult = int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (ownerThirdResult > 0)
                                {
                                    if (owner is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird && SyncExternalThirdRuleService.IsSynchronizing)
                                    {
                                        SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                            owner as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                            new SyncExternalThirdMessageParameters { MessageId = "Core.Third.ExternalThird.Message.UsedExternalThirdSyncMessage", ErrorKind = global::Lanlavik.Data.BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                            connect,
                                            businessResult);
                                    }
                                    else
                                    {
                                        // The lambda binds the error to IsOwner of this
                                        // iteration's owner.
                                        businessResult.AddError(() => owner.ThirdDescription.ThirdKind.IsOwner, BusinessErrorKindsPV.EntityRef.UsingError, errorResource);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Supplier variant. A third is queried when IsSupplier is now false. It is reported when
        /// the Supplier kind is stored and a PV.SupplyEntry row of the current domain references
        /// it. The method returns its own BusinessResult, with errors bound to IsSupplier.
        /// </summary>
        protected BusinessResult CheckSupplierKind(List<TThird> suppliers, string errorResource)
        {
            ParameterHelper.CheckNullParameter(suppliers, nameof(suppliers));

            // Declared outside the loop so that the using statement can assign it. Each iteration
            // still gets a fresh command, which is disposed at the end of that using block.
            SqlCommand command;
            var businessResult = new BusinessResult();
            const string query = @"-- on regarde si le tiers était flagué Fournisseur d'appro
                                        IF EXISTS (
                                            SELECT ThirdId
                                            FROM PV.Third_ThirdKind
                                            WHERE PV.Third_ThirdKind.ThirdId = @thirdId
                                            AND PV.Third_ThirdKind.ThirdKindId = @thirdKindId)
                                            BEGIN
                                                -- on regarde si ce tiers est utilisé dans les factures d'appro
                                                IF EXISTS (
                                                        SELECT PV.SupplyEntry.ThirdId as ThirdId
                                                        FROM PV.SupplyEntry
                                                        WHERE PV.SupplyEntry.ThirdId = @thirdId
                                                        AND PV.SupplyEntry.DomainId = @DomainId
                                                )
                                                    SELECT 1;
                                                ELSE
                                                    SELECT 0;
                                            END
                                        ELSE
                                        SELECT 0;";

            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                foreach (var supplier in suppliers)
                {
                    // pour chaque on regarde si il a été utilisé
                    if (supplier is not null && supplier.ThirdDescription is not null)
                    {
                        //for the third with supplier kind
                        if (!supplier.ThirdDescription.ThirdKind.IsSupplier)
                        {
                            using (command = connect.CreateSqlCommand(query))
                            {
                                // Provide the query string with a parameter placeholder.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@thirdId", supplier.Id));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@thirdKindId",
                                                                                          Convert.ToInt32(ThirdKinds.Supplier.StringValueOf(), CultureInfo.InvariantCulture)));
                                int surpplierThirdResult = int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (surpplierThirdResult > 0)
                                {
                                    if (supplier is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird && SyncExternalThirdRuleService.IsSynchronizing)
                                    {
                                        SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                            supplier as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                            new SyncExternalThirdMessageParameters { MessageId = "Core.Third.ExternalThird.Message.UsedExternalThirdSyncMessage", ErrorKind = global::Lanlavik.Data.BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                            connect,
                                            businessResult);
                                    }
                                    else
                                    {
                                        businessResult.AddError(() => supplier.ThirdDescription.ThirdKind.IsSupplier, BusinessErrorKindsPV.EntityRef.UsingError, errorResource);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Batch check for cadastral plots. Each distinct OwnerId of the current domain that
        /// matches a given id gets a Denied UsingError violation on the caller's businessResult and
        /// is returned. A null list or connection fails in CheckNullParameter. An empty list still
        /// runs the query and returns an empty list. A SqlException is not analysed here; it
        /// propagates as it is.
        /// </summary>
        protected List<Guid> CheckCadastralPlotThirdUsed(List<Guid> externalThirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirdIds, nameof(externalThirdIds));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            List<Guid> thirdIds = null;
            // Required joins an ambient transaction when one exists and starts one otherwise. The
            // variable called connection holds that scope, not a connection.
            using (var connection = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // DISTINCT returns each owner once, so a third that owns many plots gets a single
                // violation. The ids arrive in the table-valued parameter @thirdIds and are read
                // through its id column.
                string queryCheckUseInThirdCadastralPlot = @" SELECT DISTINCT PV.CadastralPlot.OwnerId as ThirdId
                                            FROM PV.CadastralPlot
                                            WHERE PV.CadastralPlot.OwnerId IN (SELECT id FROM @thirdIds)
                                            AND PV.CadastralPlot.DomainId = @DomainId;";
                using (SqlCommand commandCheckUseInThirdCadastralPlot = connect.CreateSqlCommand(queryCheckUseInThirdCadastralPlot))
                {
                    // Provide the query string with a parameter placeholder.
                    commandCheckUseInThirdCadastralPlot.Parameters.Clear();
                    commandCheckUseInThirdCadastralPlot.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The whole id list travels in one parameter, so a single query covers any
                    // number of thirds.
                    commandCheckUseInThirdCadastralPlot.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", externalThirdIds));

                    using (SqlDataReader readerSql = commandCheckUseInThirdCadastralPlot.ExecuteReader())
                    {
                        // The list is only created once the reader is open. If the command throws,
                        // the exception leaves the method, so it never returns null.
                        thirdIds = new List<Guid>();
                        while (readerSql.Read())
                        {
                            // A bare TThird holding only the id stands for the third in
                            // EntitiesRef, because the full entity is not loaded here.
                            var third = new TThird();
                            third.Id = SqlQueryService.GetGuidFromDataReader(readerSql, "ThirdId");
                            thirdIds.Add(third.Id);
                            businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                        }
                    }
                }

                // Reached only when the read succeeded. An exception skips it, and disposing an
                // uncompleted scope rolls the transaction back.
                connection.Complete();
            }

            return thirdIds;
        }

        /// <summary>
        /// Operation variant of the batch check, reading PV.Operation_Third. A SqlException is
        /// first turned into businessResult messages by SqlDataExceptionHandlerThird and then
        /// rethrown. The caller therefore gets both the messages and the exception, and the scope
        /// is left uncompleted.
        /// </summary>
        protected List<Guid> CheckOperationThirdUsed(List<Guid> thirdIds, global::Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            List<Guid> thirdIdsUsed = null;
            using (var connection = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // DISTINCT collapses the many links a third can have to operations into one row
                // per third.
                string queryCheckUseInThirdOperation = @" SELECT DISTINCT PV.Operation_Third.ThirdId as ThirdId
                                            FROM PV.Operation_Third
                                            WHERE PV.Operation_Third.ThirdId IN (SELECT id FROM @thirdIds)
                                            AND PV.Operation_Third.DomainId = @DomainId;";
                try
                {
                    using (SqlCommand commandCheckUseInThirdOperation = connect.CreateSqlCommand(queryCheckUseInThirdOperation))
                    {
                        // Provide the query string with a parameter placeholder.
                        commandCheckUseInThirdOperation.Parameters.Clear();
                        commandCheckUseInThirdOperation.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        commandCheckUseInThirdOperation.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        using (SqlDataReader readerSql = commandCheckUseInThirdOperation.ExecuteReader())
                        {
                            thirdIdsUsed = new List<Guid>();

                            while (readerSql.Read())
                            {
                                var third = new TThird();
                                third.Id = SqlQueryService.GetGuidFromDataReader(readerSql, "ThirdId");
                                thirdIdsUsed.Add(third.Id);
                                businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                            }
                        }
                    }

                    // mise a jour de l'état des changements.
                    connection.Complete();
                }
                catch (SqlException sqlException)
                {
                    // The handler is built for the base Third class, whatever TThird is.
                    var sqlExceptionHandler = new SqlDataExceptionHandlerThird<global::Lanlavik.PV.Common.Third.Third>();
                    sqlExceptionHandler.Analyze(sqlException, businessResult);

                    // A bare throw keeps the original stack trace after the messages have been
                    // recorded.
                    throw;
                }
            }

            return thirdIdsUsed;
        }

        /// <summary>
        /// Soil analysis variant. It returns the given ids that appear as LaboratoryId in
        /// PV.SoilAnalysis for the current domain, each marked Denied. Null checks, transaction and
        /// error handling are the same as in CheckOperationThirdUsed.
        /// </summary>
        protected List<Guid> CheckSoilAnalysisThirdUsed(List<Guid> thirdIds, global::Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            List<Guid> thirdIdsUsed = null;
            using (var connection = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // DISTINCT returns one row per laboratory, however many analyses it has done.
                string queryCheckUseInSoilAnalysis = @" SELECT DISTINCT PV.SoilAnalysis.LaboratoryId as ThirdId
                                            FROM PV.SoilAnalysis
                                            WHERE PV.SoilAnalysis.LaboratoryId IN (SELECT id FROM @thirdIds)
                                            AND PV.SoilAnalysis.DomainId = @DomainId;";
                try
                {
                    using (SqlCommand commandCheckUseInSoilAnalysis = connect.CreateSqlCommand(queryCheckUseInSoilAnalysis))
                    {
                        // Provide the query string with a parameter placeholder.
                        commandCheckUseInSoilAnalysis.Parameters.Clear();
                        commandCheckUseInSoilAnalysis.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        commandCheckUseInSoilAnalysis.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        using (SqlDataReader readerSql = commandCheckUseInSoilAnalysis.ExecuteReader())
                        {
                            thirdIdsUsed = new List<Guid>();
                            while (readerSql.Read())
                            {
                                var third = new TThird();
                                third.Id = SqlQueryService.GetGuidFromDataReader(readerSql, "ThirdId");
                                thirdIdsUsed.Add(third.Id);
                                businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                            }
                        }
                    }

                    // mise a jour de l'état des changements.
                    connection.Complete();
                }
                catch (SqlException sqlException)
                {
                    var sqlExceptionHandler = new SqlDataExceptionHandlerThird<global::Lanlavik.PV.Common.Third.Third>();
                    sqlExceptionHandler.Analyze(sqlException, businessResult);

                    throw;
                }
            }

            return thirdIdsUsed;
        }

        /// <summary>
        /// Supply entry variant. It returns the given ids referenced by PV.SupplyEntry.ThirdId in
        /// the current domain, each marked Denied. Null checks, transaction and error handling are
        /// the same as in CheckOperationThirdUsed.
        /// </summary>
        protected List<Guid> CheckSupplyEntryThirdUsed(List<Guid> thirdIds, global::Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            List<Guid> thirdIdsUsed = null;
            using (var connection = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // DISTINCT returns one row per supplier, however many entries it has.
                string queryCheckUseInSupplyEntry = @" SELECT DISTINCT PV.SupplyEntry.ThirdId as ThirdId
                                            FROM PV.SupplyEntry
                                            WHERE PV.SupplyEntry.ThirdId IN (SELECT id FROM @thirdIds)
                                            AND PV.SupplyEntry.DomainId = @DomainId;";
                try
                {
                    using (SqlCommand commandCheckUseInSupplyEntry = connect.CreateSqlCommand(queryCheckUseInSupplyEntry))
                    {
                        // Provide the query string with a parameter placeholder.
                        commandCheckUseInSupplyEntry.Parameters.Clear();
                        commandCheckUseInSupplyEntry.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        commandCheckUseInSupplyEntry.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        using (SqlDataReader readerSql = commandCheckUseInSupplyEntry.ExecuteReader())
                        {
                            thirdIdsUsed = new List<Guid>();
                            while (readerSql.Read())
                            {
                                var third = new TThird();
                                third.Id = SqlQueryService.GetGuidFromDataReader(readerSql, "ThirdId");
                                thirdIdsUsed.Add(third.Id);
                                businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                            }
                        }
                    }

                    // mise a jour de l'état des changements.
                    connection.Complete();
                }
                catch (SqlException sqlException)
                {
                    var sqlExceptionHandler = new SqlDataExceptionHandlerThird<global::Lanlavik.PV.Common.Third.Third>();
                    sqlExceptionHandler.Analyze(sqlException, businessResult);

                    throw;
                }
            }

            return thirdIdsUsed;
        }

        /// <summary>
        /// List overload; passing a HashSet selects the other overload, which reads different
        /// tables. This one looks in ActionSupport_Third and ActionSupport_HarvestMovement together
        /// and returns a set. thirdIds and connect are not validated here, so passing them non-null
        /// is left to the caller. A SqlException is analysed and rethrown as in
        /// CheckOperationThirdUsed.
        /// </summary>
        protected HashSet<Guid> CheckActionThirdUsed(List<Guid> thirdIds, global::Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            HashSet<Guid> thirdIdsUsed = null;
            using (var connection = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    // UNION merges both tables and removes duplicates. The alias in the first
                    // SELECT names the result column ThirdId, which is the name read below.
                    string queryCheckUseInActionSupport = @" SELECT DISTINCT PV.ActionSupport_Third.ThirdId as ThirdId
                                                FROM PV.ActionSupport_Third
                                                WHERE PV.ActionSupport_Third.ThirdId IN (SELECT id FROM @thirdIds)
                                                AND PV.ActionSupport_Third.DomainId = @DomainId

                                                UNION

                                                SELECT DISTINCT PV.ActionSupport_HarvestMovement.ThirdId
                                                FROM PV.ActionSupport_HarvestMovement
                                                WHERE PV.ActionSupport_HarvestMovement.ThirdId IN (SELECT id FROM @thirdIds)
                                                AND PV.ActionSupport_HarvestMovement.DomainId = @DomainId;";
                    using (SqlCommand commandCheckUseInActionSupport = connect.CreateSqlCommand(queryCheckUseInActionSupport))
                    {
                        // Provide the query string with a parameter placeholder.
                        commandCheckUseInActionSupport.Parameters.Clear();
                        commandCheckUseInActionSupport.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        commandCheckUseInActionSupport.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                        using (SqlDataReader readerSql = commandCheckUseInActionSupport.ExecuteReader())
                        {
                            thirdIdsUsed = new HashSet<Guid>();
                            while (readerSql.Read())
                            {
                                var third = new TThird();
                                third.Id = SqlQueryService.GetGuidFromDataReader(readerSql, "ThirdId");
                                // UNION already returns each id once, and the Contains test also
                                // ensures only one violation per id.
                                if (!thirdIdsUsed.Contains(third.Id))
                                {
                                    thirdIdsUsed.Add(third.Id);
                                    businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                                }
                            }
                        }
                    }

                    // mise a jour de l'état des changements.
                    connection.Complete();
                }
                catch (SqlException sqlException)
                {
                    var sqlExceptionHandler = new SqlDataExceptionHandlerThird<global::Lanlavik.PV.Common.Third.Third>();
                    sqlExceptionHandler.Analyze(sqlException, businessResult);

                    throw;
                }
            }

            return thirdIdsUsed;
        }

        /// <summary>
        /// Answers whether a third may still serve the given farm group. The answer is true when
        /// the third is an external third of the domain attached to that farm group or to the farm
        /// group's company. Failing that, it is true when the third is itself that company. Both
        /// tests are merged into one script, so a single round trip yields 1 or 0.
        /// </summary>
        public BusinessResult<bool> IsAvailableThird(Guid thirdId, Guid farmGroupId)
        {
            ParameterHelper.CheckNullParameter(thirdId, nameof(thirdId));
            ParameterHelper.CheckNullParameter(farmGroupId, nameof(farmGroupId));

            var businessResult = new BusinessResult<bool>();
            bool isAvailableThird = false;
            // Fallback test: the third is a Company of the domain and is the company the farm
            // group belongs to. This text is inserted into the ELSE branch of the next script.
            string queryCheckFarmGroup = @"-- Vérifie que le groupe d'exploitation n'a pas changé de société
                                                        IF EXISTS (SELECT PV.Company.CompanyId
                                                                    FROM PV.Company
                                                                    WHERE PV.Company.DomainId = @DomainId
                                                                    AND PV.Company.CompanyId = @ThirdId
                                                                    AND PV.Company.CompanyId = (  SELECT PV.FarmGroup.CompanyId 
                                                                                                        FROM PV.FarmGroup 
                                                                                                        WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                                                        AND PV.FarmGroup.DomainId = @DomainId))
                                                            SELECT 1
                                                         ELSE
                                                            SELECT 0;";

            // First test: the third is an external third of the domain whose FarmGroupId is the
            // farm group, or whose CompanyId is the farm group's company. Example with farm group
            // G of company C: an external third on G gives 1, and an external third on C gives 1.
            // C itself fails this test, falls to the ELSE test and gets 1 there. A third matching
            // neither test gives 0.
            string queryCheckThirdCanProvision = @"--Vérifie que le tiers peut approvisionner l'exploitation
                                            IF EXISTS ( SELECT PV.ExternalThird.ExternalThirdId
                                                        FROM PV.ExternalThird
                                                        WHERE PV.ExternalThird.ExternalThirdId = @ThirdId
                                                        AND PV.ExternalThird.DomainId = @DomainId
                                                        AND (   --Vérifie si le tiers d'exploitation n'a pas changé de groupe d'exploitation
                                                                PV.ExternalThird.FarmGroupId = @FarmGroupId 
                                                            OR 
                                                                --Vérifie si le tiers de société n'a pas changé de société
                                                                PV.ExternalThird.CompanyId = (  SELECT PV.FarmGroup.CompanyId 
                                                                                                FROM PV.FarmGroup 
                                                                                                WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                                                AND PV.FarmGroup.DomainId = @DomainId)))
                                                SELECT 1
                                             ELSE
                                                BEGIN 
                                                    {0}
                                                END;";

            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // The script contains no other braces, so string.Format only replaces {0} with the
                // company test. Both parts use the same parameter names, so one set of parameters
                // serves both.
                queryCheckThirdCanProvision = string.Format(CultureInfo.InvariantCulture, queryCheckThirdCanProvision, queryCheckFarmGroup);
                using (var commandCheckActionThird = connect.CreateSqlCommand(queryCheckThirdCanProvision))
                {
                    try
                    {
                        commandCheckActionThird.Parameters.Clear();
                        commandCheckActionThird.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        commandCheckActionThird.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        commandCheckActionThird.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));

                        // Convert.ToInt32 reads the 0 or 1 produced by the script; any positive
                        // value means the third is available.
                        int numberOfResult = Convert.ToInt32(commandCheckActionThird.ExecuteScalar(), CultureInfo.InvariantCulture);
                        if (numberOfResult > 0)
                        {
                            isAvailableThird = true;
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // SQL errors are recorded in the result and then rethrown, so in that case
                        // no value is returned.
                        var sqlExceptionHandler = new SqlDataExceptionHandlerThird<global::Lanlavik.PV.Common.Third.Third>();
                        sqlExceptionHandler.Analyze(sqlException, businessResult);

                        throw;
                    }
                }
            }

            // Reached only when no SqlException escaped; otherwise the method exits by throwing.
            businessResult.Value = isAvailableThird;

            return businessResult;
        }

        /// <summary>
        /// Batch check for PV.OtherCreditCost. It runs through a DataAccessSession bound to the
        /// caller's connection and businessResult, with SqlDataExceptionHandlerExternalThird as the
        /// error handler. It returns the used ids, each marked Denied. Only the id list is checked
        /// for null; connect goes straight to the session.
        /// </summary>
        protected List<Guid> CheckOtherCreditCostThirdUsed(List<Guid> externalThirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirdIds, nameof(externalThirdIds));

            // DISTINCT keeps one row per third. No alias is needed because the column is already
            // named ThirdId.
            string queryOther = @"SELECT DISTINCT PV.OtherCreditCost.ThirdId
                                            FROM PV.OtherCreditCost
                                            WHERE PV.OtherCreditCost.ThirdId IN (SELECT id FROM @thirdIds)
                                            AND PV.OtherCreditCost.DomainId = @DomainId;";

            List<Guid> thirdIdsUsed = null;

            // Two using statements share one block, so the command is disposed first and the
            // session after it.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
            using (var command = session.CreateSqlCommand(queryOther))
            {
                // Provide the query string with a parameter placeholder.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", externalThirdIds));
                using (var reader = command.ExecuteReader())
                {
                    thirdIdsUsed = new List<Guid>();

                    while (reader.Read())
                    {
                        var third = new TThird();
                        third.Id = reader.GetGuidValue("ThirdId");
                        thirdIdsUsed.Add(third.Id);
                        businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                    }
                }

                // The session is completed only when businessResult still reports success after
                // reading. Otherwise it is disposed without Complete.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return thirdIdsUsed;
        }

        /// <summary>
        /// Fertiliser delivery note variant. A third counts as used when it is the receiver or the
        /// producer of a note in the current domain. Session use and completion rule are the same
        /// as in CheckOtherCreditCostThirdUsed.
        /// </summary>
        protected List<Guid> CheckFertilizerDeliveryNoteThirdUsed(List<Guid> externalThirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirdIds, nameof(externalThirdIds));

            // UNION removes duplicates across both branches, so a third that is both producer and
            // receiver is returned and marked once. The alias in the first SELECT names the column
            // ThirdId.
            string query = @"SELECT DISTINCT PV.FertilizerDeliveryNote.ReceiverId as ThirdId
                                            FROM PV.FertilizerDeliveryNote
                                            WHERE PV.FertilizerDeliveryNote.ReceiverId IN (SELECT id FROM @thirdIds)
                                            AND PV.FertilizerDeliveryNote.DomainId = @DomainId

                                          UNION

                                          SELECT DISTINCT PV.FertilizerDeliveryNote.ProducerId as ThirdId
                                            FROM PV.FertilizerDeliveryNote
                                            WHERE PV.FertilizerDeliveryNote.ProducerId IN (SELECT id FROM @thirdIds)
                                            AND PV.FertilizerDeliveryNote.DomainId = @DomainId";


            List<Guid> thirdIdsUsed = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
            using (var command = session.CreateSqlCommand(query))
            {
                // Provide the query string with a parameter placeholder.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", externalThirdIds));
                using (var reader = command.ExecuteReader())
                {
                    thirdIdsUsed = new List<Guid>();

                    while (reader.Read())
                    {
                        var third = new TThird();
                        third.Id = reader.GetGuidValue("ThirdId");
                        thirdIdsUsed.Add(third.Id);
                        businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return thirdIdsUsed;
        }

        /// <summary>
        /// Spreading unit variant. It returns an empty set without touching the database when the
        /// id set is null or empty, the connection is null, or businessResult already reports a
        /// failure. Otherwise each given id found as LandLenderId in PV.SpreadingUnit is marked
        /// Denied and returned.
        /// </summary>
        protected HashSet<Guid> CheckSpreadingUnitThirdUsed(HashSet<Guid> externalThirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            var result = new HashSet<Guid>();

            // Testing IsSuccess first means no further query runs once an earlier check in the
            // same businessResult has failed.
            if (externalThirdIds == null || externalThirdIds.Count == 0 || connect == null || !businessResult.IsSuccess)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
            {
                // There is no DISTINCT, so a land lender of several units comes back once per
                // unit; the HashSet keeps one copy of its id.
                string query = @"SELECT PV.SpreadingUnit.LandLenderId
                                                FROM PV.SpreadingUnit
                                                WHERE PV.SpreadingUnit.LandLenderId IN (SELECT id FROM @ThirdIds)
                                                AND PV.SpreadingUnit.DomainId = @DomainId;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", externalThirdIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var third = new TThird();
                            // Read under the unaliased column name, LandLenderId.
                            third.Id = SqlQueryService.GetGuidFromDataReader(reader, "LandLenderId");
                            result.Add(third.Id);
                            businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                        }
                    }
                }

                // Same completion rule as the other session-based checks: Complete only while the
                // result still succeeds.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// OAD phyto prescriber variant. It has the same guards and flow as
        /// CheckSpreadingUnitThirdUsed and reads PrescriberId of PV.OADPhytoValidating.
        /// </summary>
        protected HashSet<Guid> CheckOADPhytoPrescriberUsed(HashSet<Guid> externalThirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            var result = new HashSet<Guid>();

            if (externalThirdIds == null || externalThirdIds.Count == 0 || connect == null || !businessResult.IsSuccess)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
            {
                string query = @"SELECT PV.OADPhytoValidating.PrescriberId
                                                FROM PV.OADPhytoValidating
                                                WHERE PV.OADPhytoValidating.PrescriberId IN (SELECT id FROM @ThirdIds)
                                                AND PV.OADPhytoValidating.DomainId = @DomainId;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", externalThirdIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var third = new TThird();
                            // Read under PrescriberId because the query has no alias.
                            third.Id = SqlQueryService.GetGuidFromDataReader(reader, "PrescriberId");
                            result.Add(third.Id);
                            businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Technician variant reading TechnicianId from the same table. A third that is both
        /// prescriber and technician is found by both checks.
        /// </summary>
        protected HashSet<Guid> CheckOADPhytoTechnicianUsed(HashSet<Guid> externalThirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            var result = new HashSet<Guid>();

            if (externalThirdIds == null || externalThirdIds.Count == 0 || connect == null || !businessResult.IsSuccess)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
            {
                string query = @"SELECT PV.OADPhytoValidating.TechnicianId
                                                FROM PV.OADPhytoValidating
                                                WHERE PV.OADPhytoValidating.TechnicianId IN (SELECT id FROM @ThirdIds)
                                                AND PV.OADPhytoValidating.DomainId = @DomainId;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", externalThirdIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var third = new TThird();
                            // Read under TechnicianId, the unaliased column name.
                            third.Id = SqlQueryService.GetGuidFromDataReader(reader, "TechnicianId");
                            result.Add(third.Id);
                            businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Effluent producer/receiver variant. A null or empty list returns an empty result without
        /// opening a connection. A third is queried when IsEffluentProducerReceiver is now false.
        /// It is reported when the ProducerReceiverManure kind is stored and any of four links uses
        /// it. The method returns its own BusinessResult.
        /// </summary>
        protected BusinessResult CheckEffluentProducerReceiverKind(List<TThird> effluentProducerReceivers, string errorResource)
        {
            var businessResult = new BusinessResult();

            if (effluentProducerReceivers is null || effluentProducerReceivers.Count == 0)
            {
                return businessResult;
            }

            // Usage means any of: land lender of a spreading unit, producer on an action supply,
            // producer on a fertiliser delivery note, or receiver on one. The UNIONed subquery
            // only feeds EXISTS, so one matching row in any branch gives 1.
            const string query = @"-- on regarde si le tiers était flagué Producteur et/ou receveur d'effluent
                                        IF EXISTS (
                                            SELECT ThirdId
                                            FROM PV.Third_ThirdKind
                                            WHERE PV.Third_ThirdKind.ThirdId = @ThirdId
                                            AND PV.Third_ThirdKind.ThirdKindId = @ThirdKindId)
                                            BEGIN
                                                -- on regarde si ce tiers est utilisé dans les unités d'épandage
                                                IF EXISTS (
                                                        SELECT PV.SpreadingUnit.LandLenderId as ThirdId
                                                        FROM PV.SpreadingUnit
                                                        WHERE PV.SpreadingUnit.LandLenderId = @ThirdId
                                                        AND PV.SpreadingUnit.DomainId = @DomainId
                                                    UNION
                                                        SELECT PV.ActionSupply.ProducerId
                                                        FROM PV.ActionSupply
                                                        WHERE PV.ActionSupply.ProducerId = @ThirdId
                                                        AND PV.ActionSupply.DomainId = @DomainId
                                                    UNION
                                                        SELECT PV.FertilizerDeliveryNote.ProducerId
                                                        FROM PV.FertilizerDeliveryNote
                                                        WHERE PV.FertilizerDeliveryNote.ProducerId = @ThirdId
                                                        AND PV.FertilizerDeliveryNote.DomainId = @DomainId
                                                    UNION
                                                        SELECT PV.FertilizerDeliveryNote.ReceiverId
                                                        FROM PV.FertilizerDeliveryNote
                                                        WHERE PV.FertilizerDeliveryNote.ReceiverId = @ThirdId
                                                        AND PV.FertilizerDeliveryNote.DomainId = @DomainId
                                                )
                                                    SELECT 1;
                                                ELSE
                                                    SELECT 0;
                                            END
                                        ELSE
                                        SELECT 0;";

            // The connection is opened only after the empty-list return, and it is shared by every
            // query and sync message in the loop.
            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                foreach (var effluentProducerReceiver in effluentProducerReceivers)
                {
                    // pour chaque on regarde si il a été utilisé
                    if (effluentProducerReceiver?.ThirdDescription != null)
                    {
                        //for the third with effluent producer receiver kind
                        if (!effluentProducerReceiver.ThirdDescription.ThirdKind.IsEffluentProducerReceiver)
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(query))
                            {
                                // Provide the query string with a parameter placeholder.
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", effluentProducerReceiver.Id));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId", Convert.ToInt32(ThirdKinds.ProducerReceiverManure.StringValueOf(), CultureInfo.InvariantCulture)));
                                // Same 0 or 1 contract as the other kind checks; above zero means
                                // the stored kind is still in use.
                                int effluentProducerReceiverThirdResultExec = int.Parse(command.ExecuteScalar().ToString(), CultureInfo.InvariantCulture);
                                if (effluentProducerReceiverThirdResultExec > 0)
                                {
                                    if (effluentProducerReceiver is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird && SyncExternalThirdRuleService.IsSynchronizing)
                                    {
                                        SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                            effluentProducerReceiver as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                            new SyncExternalThirdMessageParameters { MessageId = "Core.Third.ExternalThird.Message.UsedExternalThirdSyncMessage", ErrorKind = global::Lanlavik.Data.BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                            connect,
                                            businessResult);
                                    }
                                    else
                                    {
                                        // The error is bound to IsEffluentProducerReceiver of this
                                        // iteration's third, with the caller's errorResource.
                                        businessResult.AddError(() => effluentProducerReceiver.ThirdDescription.ThirdKind.IsEffluentProducerReceiver, BusinessErrorKindsPV.EntityRef.UsingError, errorResource);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Marks, in the caller's dictionary, the ids that are external thirds of the domain stored
        /// with the given kind. Entries the query finds are set to true; all others keep their
        /// incoming value, so a true stays true. Example: {A: false, B: false, C: true}, with only
        /// A of that kind, becomes {A: true, B: false, C: true}. The same dictionary object is
        /// returned as Value.
        /// </summary>
        public BusinessResult<Dictionary<Guid, bool>> CheckThirdKind(Dictionary<Guid, bool> actionThirdThirdKinds, ThirdKinds kind)
        {
            var businessResult = new BusinessResult<Dictionary<Guid, bool>>();
            // Placeholder value, replaced by the caller's dictionary once the query has run.
            businessResult.Value = new Dictionary<Guid, bool>();

            using (var connect = new global::Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();

                using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
                {
                    // Joining on DomainId as well as id keeps kind rows of other domains out. Ids
                    // absent from PV.ExternalThird are never found, so they are never set to true.
                    string query = @"SELECT ExternalThirdId FROM PV.ExternalThird ET 
                                    INNER JOIN PV.Third_ThirdKind TK ON ET.ExternalThirdId = TK.ThirdId AND ET.DomainId = TK.DomainId 
                                    WHERE TK.ThirdKindId = @ThirdKindId AND ET.ExternalThirdId IN (SELECT id FROM @ThirdIds) AND ET.DomainId=@DomainId";

                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The enum's integer value is passed directly as the kind id.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId", (int)kind));
                        // The keys are copied into a list for the table-valued parameter, so the
                        // query sees the ids as they are at this point.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", actionThirdThirdKinds.Keys.ToList()));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Every id read here is one of the keys, because the query filters
                                // on @ThirdIds. The indexer therefore overwrites an existing entry
                                // rather than adding one.
                                actionThirdThirdKinds[SqlQueryService.GetGuidFromDataReader(reader, "ExternalThirdId")] = true;
                            }
                        }
                    }

                    // Completed only when the session's result still reports success.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                // Hands back the caller's own dictionary, now updated, instead of a copy.
                businessResult.Value = actionThirdThirdKinds;
                return businessResult;
            }
        }

        /// <summary>
        /// Harvest invoice variant. It returns an empty set without a query when the id set is null
        /// or empty, the connection is null, or businessResult has already failed. Otherwise each
        /// given id found as PV.HarvestInvoice.ThirdId in the current domain is marked Denied and
        /// returned.
        /// </summary>
        protected HashSet<Guid> CheckHarvestInvoiceThirdUsed(
            HashSet<Guid> externalThirdIds,
            ConnectBase connect,
            BusinessResult businessResult)
        {
            var result = new HashSet<Guid>();

            if (externalThirdIds.IsNullOrEmpty() || connect is null || !businessResult.IsSuccess)
            {
                return result;
            }


            // There is no DISTINCT, so a third with several invoices returns several rows; the set
            // keeps its id once.
            var query = @"
SELECT PV.HarvestInvoice.ThirdId
FROM PV.HarvestInvoice
WHERE
    PV.HarvestInvoice.ThirdId IN (SELECT id FROM @ThirdIds)
    AND PV.HarvestInvoice.DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
            using (var command = session.CreateSqlCommand(query))
            {
                // Parameters are matched by name, so their order relative to the other checks does
                // not matter.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", externalThirdIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var third = new TThird();
                        third.Id = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                        result.Add(third.Id);
                        businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                    }
                }
                // The session is committed only if the result still succeeds after the violations
                // have been added.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Farm OAD variant. A third counts as used when it is the main or the second technician of
        /// a PV.FarmOAD row in the current domain. Guards and completion rule are the same as in
        /// the harvest invoice check.
        /// </summary>
        protected HashSet<Guid> CheckFarmOADThirdUsed(
            HashSet<Guid> externalThirdIds,
            ConnectBase connect,
            BusinessResult businessResult)
        {
            var result = new HashSet<Guid>();

            if (externalThirdIds.IsNullOrEmpty() || connect is null || !businessResult.IsSuccess)
            {
                return result;
            }


            // The alias in the first SELECT names the union's column ThirdId for both branches.
            // UNION also drops the duplicate when one third fills both technician slots.
            var query = @"
                        SELECT FOAD.MainTechnicianId AS ThirdId
                        FROM PV.FarmOAD FOAD
                        WHERE
                        FOAD.MainTechnicianId IN (SELECT id FROM @ThirdIds)
                        AND FOAD.DomainId = @DomainId
                    UNION
                        SELECT FOAD.SecondTechnicianId
                        FROM PV.FarmOAD FOAD
                        WHERE
                        FOAD.SecondTechnicianId IN (SELECT id FROM @ThirdIds)
                        AND FOAD.DomainId = @DomainId
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerExternalThird>(connect, businessResult))
            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", externalThirdIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var third = new TThird();
                        third.Id = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                        result.Add(third.Id);
                        businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// HashSet overload; passing a List selects the other overload. It finds ids used as
        /// agronomist on PV.Action or as producer on PV.ActionSupply, marks each Denied and returns
        /// them. A null or empty set, or a businessResult that has already failed, returns an empty
        /// set without a query. Errors are analysed by the handler for the base Third class.
        /// </summary>
        protected HashSet<Guid> CheckActionThirdUsed(HashSet<Guid> thirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            var result = new HashSet<Guid>();

            if (thirdIds is null || thirdIds.Count == 0 || !businessResult.IsSuccess)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerThird<global::Lanlavik.PV.Common.Third.Third>>(connect, businessResult))
            {
                // A union takes its column name from its first SELECT, so producer ids also come
                // back under AgronomistThirdId.
                string queryCheckUseInActionSupport = @"SELECT A.AgronomistThirdId 
                                                 FROM PV.Action A
                                                 WHERE A.DomainId = @DomainId
                                                 AND A.AgronomistThirdId IN (SELECT Id FROM @ThirdIds)
                                            UNION
                                                SELECT ASU.ProducerId
                                                FROM PV.ActionSupply ASU
                                                WHERE ASU.DomainId = @DomainId
                                                AND ASU.ProducerId IN (SELECT Id FROM @ThirdIds);";

                using (var commandCheckUseInActionSupport = session.CreateSqlCommand(queryCheckUseInActionSupport))
                {
                    // Provide the query string with a parameter placeholder..
                    commandCheckUseInActionSupport.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    commandCheckUseInActionSupport.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));

                    using (var readerSql = commandCheckUseInActionSupport.ExecuteReader())
                    {
                        while (readerSql.Read())
                        {
                            var third = new TThird();
                            // Both agronomists and producers are read under AgronomistThirdId, the
                            // column name the union takes from its first SELECT.
                            third.Id = SqlQueryService.GetGuidFromDataReader(readerSql, "AgronomistThirdId");
                            result.Add(third.Id);
                            businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Public usage check on IE settings. A third counts as used when it is the LaunchingId of
        /// a PV.IESettings row joined to an IP.ScheduledTaskSetting task of the current domain.
        /// Guards are the same as in the HashSet action check. The bare entity built for each hit
        /// is a base Third, not a TThird.
        /// </summary>
        public HashSet<Guid> CheckScheduledIEThirdUsed(HashSet<Guid> thirdIds, ConnectBase connect, BusinessResult businessResult)
        {
            var result = new HashSet<Guid>();

            if (thirdIds is null || thirdIds.Count == 0 || !businessResult.IsSuccess)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerThird<global::Lanlavik.PV.Common.Third.Third>>(connect, businessResult))
            {
                // In an INNER JOIN, the domain and id filters placed in the ON clause act like a
                // WHERE clause. There is no DISTINCT, so a third that launches several scheduled
                // tasks returns once per task; the set keeps one copy.
                string queryCheckUseInIEThird = @"SELECT LaunchingId 
                                                 FROM IP.ScheduledTaskSetting STS
                                                 INNER JOIN PV.IESettings IES ON IES.IEId = STS.TaskId AND STS.DomainId = IES.DomainId
                                                 AND STS.DomainId = @DomainId
                                                 AND IES.LaunchingId IN (SELECT Id FROM @ThirdIds);";

                using (var commandCheckUseInIEThird = session.CreateSqlCommand(queryCheckUseInIEThird))
                {
                    // Provide the query string with a parameter placeholder..
                    commandCheckUseInIEThird.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    commandCheckUseInIEThird.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));

                    using (var readerSql = commandCheckUseInIEThird.ExecuteReader())
                    {
                        while (readerSql.Read())
                        {
                            var third = new Lanlavik.PV.Common.Third.Third();
                            third.Id = SqlQueryService.GetGuidFromDataReader(readerSql, "LaunchingId");
                            result.Add(third.Id);
                            businessResult.EntitiesRef[third].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Denied);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Reports thirds that lost the equipment supplier flag while still used in equipment
        /// maintenance. ExternalThirdDalService.IsUsedInEquipmentMaintenance gets the ids of thirds
        /// whose IsEquipmentSupplier is false. It returns an id-to-used map inside a
        /// BusinessResult, which this method extends and returns. A used external third gets a sync
        /// message during synchronisation and an error otherwise. A used company always gets the
        /// company error, and other third types get nothing.
        /// </summary>
        protected BusinessResult CheckEquipmentMaintenanceSupplierChangedKind(IEnumerable<TThird> thirds, global::Lanlavik.Data.ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, bool>> result = null;
            // The session wraps the caller's connection and uses the maintenance SQL error
            // handler. The result variable is only assigned on the next line, inside the session.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(connect, result))
            {
                // The filter reads every third's ThirdDescription and ThirdKind, so none of them
                // may be null. Thirds that keep the flag are left out of the lookup.
                result = ExternalThirdDalService.IsUsedInEquipmentMaintenance(thirds.Where(item => !item.ThirdDescription.ThirdKind.IsEquipmentSupplier).Select(item => item.Id), session.Connection);

                foreach (var item in result.Value)
                {
                    if (item.Value)
                    {
                        // Looks the entity up again by id. thirds is enumerated once for each used
                        // id, so a deferred sequence would be re-evaluated each time.
                        var third = thirds.FirstOrDefault(i => i.Id == item.Key);
                        if (third is not null)
                        {
                            // For an external third during synchronisation, the message goes
                            // through the sync service, using the session connection cast to
                            // Connect. Outside synchronisation it becomes an error bound to
                            // IsEquipmentSupplier, with the same message id.
                            if (third is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird)
                            {
                                if (SyncExternalThirdRuleService.IsSynchronizing)
                                {
                                    SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                        third as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                        new SyncExternalThirdMessageParameters { MessageId = EquipmentMaintenanceSupplierChangedKindMessageId, ErrorKind = BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                        session.Connection as Lanlavik.Progiciel.Data.Connect,
                                        result);
                                }
                                else
                                {
                                    result.AddError(() => third.ThirdDescription.ThirdKind.IsEquipmentSupplier, BusinessErrorKindsPV.EntityRef.UsingError, EquipmentMaintenanceSupplierChangedKindMessageId);
                                }
                            }
                            else if (third is global::Lanlavik.PV.Common.Third.Company.Company)
                            {
                                // Companies get their own message resource and are reported as
                                // errors even during synchronisation.
                                result.AddError(() => third.ThirdDescription.ThirdKind.IsEquipmentSupplier, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Third.Company.Message.EquipmentSupplierCompanyUsedError");
                            }
                        }
                    }
                }

                // The session is committed only if the result still reports success after the
                // messages have been added.
                if (result.IsSuccess)
                {
                    session.Complete();
                }

                return result;
            }
        }

        /// <summary>
        /// Service provider counterpart of the maintenance check. Ids of thirds whose
        /// IsServiceProvider is false go to ExternalThirdDalService.IsUsedInAction. Each id mapped
        /// to true is reported as in the maintenance check, using the service provider message ids.
        /// The returned result carries the id-to-used map as Value.
        /// </summary>
        protected BusinessResult<Dictionary<Guid, bool>> CheckServiceProviderChangedKind(IEnumerable<TThird> thirds, global::Lanlavik.Data.ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, bool>> result = null;
            using (var session = new DataAccessSession<SqlDataExceptionHandlerActionSupply>(connect, result))
            {
                // Same precondition as the maintenance check: every third needs a description that
                // has a kind.
                result = ExternalThirdDalService.IsUsedInAction(thirds.Where(item => !item.ThirdDescription.ThirdKind.IsServiceProvider).Select(item => item.Id), session.Connection);

                // Only keys mapped to true are visited; the Where and Select narrow the map before
                // the loop starts.
                foreach (var item in result.Value.Where(item => item.Value).Select(item => item.Key))
                {
                    var third = thirds.FirstOrDefault(i => i.Id == item);
                    if (third is not null)
                    {
                        if (third is global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird)
                        {
                            // During synchronisation, external thirds get a sync message through
                            // the session connection; otherwise they get an error bound to
                            // IsServiceProvider.
                            if (SyncExternalThirdRuleService.IsSynchronizing)
                            {
                                SyncExternalThirdRuleService.AddBusinessSyncMessage(
                                    third as global::Lanlavik.PV.Common.Third.ExternalThird.ExternalThird,
                                    new SyncExternalThirdMessageParameters { MessageId = ServiceProviderKindMessageId, ErrorKind = BusinessErrorKindsPV.Sync.ThirdRef.UsedThirdKind },
                                    session.Connection as Lanlavik.Progiciel.Data.Connect,
                                    result);
                            }
                            else
                            {
                                result.AddError(() => third.ThirdDescription.ThirdKind.IsServiceProvider, BusinessErrorKindsPV.EntityRef.UsingError, ServiceProviderKindMessageId);
                            }
                        }
                        else if (third is global::Lanlavik.PV.Common.Third.Company.Company)
                        {
                            // Companies are reported with their own message resource, whether or
                            // not a synchronisation is running.
                            result.AddError(() => third.ThirdDescription.ThirdKind.IsServiceProvider, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Third.Company.Message.ServiceProviderCompanyUsedError");
                        }
                    }
                }

                // Returned from inside the using block, so the session is disposed after the
                // return value is taken.
                return result;
            }
        }
    }
}
