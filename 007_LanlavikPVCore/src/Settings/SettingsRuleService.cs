/*
 * Runs business-rule checks on user settings before they are saved. Most methods walk a settings
 * collection, pick out one concrete settings type, and send SQL Server an IF EXISTS query asking
 * whether a matching row already exists in the current domain; a match adds a unicity warning to a
 * BusinessResult. The instance checks and the static Action*Settings checks borrow a connection
 * through DalHelper and release it in a finally block. The DefaultFilterSettings checks open their
 * own Connect, and the PlotUserSettings check goes through a DataAccessSession and returns its own
 * result. CheckPrintingSettings touches no database and only enforces a length limit on
 * LastPdfPath.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Règles métier pour les paramètres utilisateur
    /// </summary>
    public class SettingsRuleService
    {
        /// <summary>
        /// Vérification de l'unicité pour les paramètres de type <see cref="DocumentKindSettings"/>
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public void CheckDocumentKindSettingsUnicity(SettingsBaseCollection settings, Connect connect, BusinessResult businessResult)
        {
            //Init Interne SQL
            string SQLQuery;
            // Declared before the try so the finally block can release it; the value comes from
            // DalHelper.GetConnectLocal below.
            Connect connectLocal = null;
            // The collection is checked through ParameterHelper before any connection is taken, so
            // nothing needs releasing on that path.
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            // With a null result, a new BusinessResult is made here so the AddWarning calls below
            // always have a target; since the parameter is passed by value, warnings added to that
            // new object stay inside this method.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Obtained from the caller's connect through DalHelper; the finally block hands both
            // back to DalHelper.DisposeConnectLocal, so the two calls must stay matched if this
            // code changes.
            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // Each DocumentKindSettings gets its own query; other setting types in the
                // collection are skipped, and an empty collection runs no SQL.
                foreach (var setting in settings)
                {
                    if (setting is DocumentKindSettings)
                    {
                        // IF EXISTS ... SELECT 1 ELSE SELECT 0 always yields a single int row,
                        // which is what lets ExecuteScalar be unboxed with (int) below; the key
                        // tested is ThirdId plus DocumentKindId within the domain.
                        SQLQuery = @"IF EXISTS (SELECT
                                                PV.DocumentKindSettings.DocumentKindId   
                                            FROM
                                                PV.DocumentKindSettings
                                            WHERE
                                                PV.DocumentKindSettings.ThirdId = @ThirdId
                                                AND
                                                PV.DocumentKindSettings.DocumentKindId = @DocumentKindId
                                                AND
                                                PV.DocumentKindSettings.DomainId = @DomainId)
                            SELECT 1 ELSE SELECT 0;";
                        using Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(SQLQuery);
                        {
                            try
                            {
                                //Alimentation des paramètres sql
                                command.Parameters.Add(
                                    SqlQueryService.CreateNullableGuidParameter("@ThirdId", (setting as DocumentKindSettings).ThirdId));
                                // DocumentKindId is part of the key only in this check, so the
                                // same third can hold one row per document kind without a match.
                                command.Parameters.Add(
                                    SqlQueryService.CreateIntParameter("@DocumentKindId", (setting as DocumentKindSettings).DocumentKindId));
                                // The domain parameter takes no value from the setting, so every
                                // query is scoped by the domain SqlQueryService supplies.
                                command.Parameters.Add(
                                    SqlQueryService.CreateDomainIdParameter());

                                // The query runs before the caller kind is tested, so each setting
                                // costs a round trip even when the caller is not Synchro. Example:
                                // a row exists (1) and the caller is Synchro, so a warning is
                                // added; a row exists but the caller kind differs, so nothing is
                                // recorded.
                                if ((int)command.ExecuteScalar() > 0 &&
                                    ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchro)
                                {
                                    // The warning is attached to the setting itself through the
                                    // lambda and uses the shared unicity message key.
                                    businessResult.AddWarning<SettingsBase>(() => setting, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Settings.Message.SettingsUnicityWarning");
                                }
                            }
                            catch (Microsoft.Data.SqlClient.SqlException)
                            {
                                // throw; rethrows the original SqlException with its stack trace;
                                // the outer finally still releases the connection.
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
                throw;
            }
            finally
            {
                // Runs on success and on any exception, so the connection taken at the top is
                // always handed back.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// Vérification de l'unicité pour les paramètres de type <see cref="PrintingSettings"/>
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public void CheckPrintingSettingsUnicity(SettingsBaseCollection settings, Connect connect, BusinessResult businessResult)
        {
            //Init Interne SQL
            string SQLQuery;
            Connect connectLocal = null;
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                foreach (var setting in settings)
                {
                    if (setting is PrintingSettings)
                    {
                        // Unlike the DocumentKindSettings check, the key here is only ThirdId
                        // within the domain, so any existing printing row for that third counts as
                        // a match.
                        SQLQuery = @"IF EXISTS (SELECT
                                                PV.PrintingSettings.Id   
                                            FROM
                                                PV.PrintingSettings
                                            WHERE
                                                PV.PrintingSettings.ThirdId = @ThirdId
                                                AND
                                                PV.PrintingSettings.DomainId = @DomainId)
                            SELECT 1 ELSE SELECT 0;";
                        using Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(SQLQuery);
                        {
                            try
                            {
                                //Alimentation des paramètres sql
                                command.Parameters.Add(
                                    SqlQueryService.CreateNullableGuidParameter("@ThirdId", (setting as PrintingSettings).ThirdId));
                                command.Parameters.Add(
                                    SqlQueryService.CreateDomainIdParameter());

                                // Same rule as the other unicity checks: a matching row yields 1,
                                // and the warning is only recorded for a Synchro caller.
                                if ((int)command.ExecuteScalar() > 0 &&
                                    ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchro)
                                {
                                    businessResult.AddWarning<SettingsBase>(() => setting, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Settings.Message.SettingsUnicityWarning");
                                }
                            }
                            catch (Microsoft.Data.SqlClient.SqlException)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
                throw;
            }
            finally
            {
                // Paired with GetConnectLocal above and runs on every exit path.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// Vérification de la longueur du champ LastPdfPath
        /// </summary>
        /// <param name="printingSettings"></param>
        /// <param name="businessResult"></param>
        public static void CheckPrintingSettings(PrintingSettings printingSettings, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(printingSettings, nameof(printingSettings));
            // A missing result is replaced locally so the violation below has a target.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The limit is strict: a path of 200 characters passes and one of 201 is flagged; a
            // null path is not checked at all.
            if (printingSettings != null && printingSettings.LastPdfPath != null && printingSettings.LastPdfPath.Length > 200)
            {
                // Recorded as an Error-level violation on the LastPdfPath property of this entity,
                // whereas the unicity checks only add warnings.
                businessResult.EntitiesRef[printingSettings].PropertiesRef[nameof(printingSettings.LastPdfPath)].
                    Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, BusinessViolationLevel.Error,
                    "Core.Settings.Message.LastPdfPathLength");
            }
        }

        /// <summary>
        /// Verifie l'existance des valeurs lié aux paramètras utilsateur filtrage
        /// </summary>
        /// <param name="settings">Paramètre passé depuis le service</param>
        /// <param name="businessResult">Voilations liés</param>
        public void CheckDefaultFilterSettingsLinkedData(SettingsBaseCollection settings, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            // The out parameter always starts as a fresh result, so nothing the caller held before
            // is carried in.
            businessResult = new BusinessResult();
            string SQLQuery;
            // This check opens and disposes its own connection instead of borrowing one, which is
            // why it takes no connect parameter.
            using (Connect connect = new Connect())
            {
                connect.Open();
                foreach (var setting in settings)
                {
                    // Only DefaultFilterSettings with at least one farm id are checked; a null or
                    // empty FarmIds list runs no query and adds nothing.
                    if (setting is DefaultFilterSettings && (setting as DefaultFilterSettings).FarmIds != null && (setting as DefaultFilterSettings).FarmIds.Count > 0)
                    {
                        // The ids are sent as a table parameter, so one query tests the whole
                        // list; the result is 1 as soon as any listed farm still exists in the
                        // domain.
                        SQLQuery = @"IF EXISTS (SELECT
                                                    PV.Farm.FarmId
                                             FROM
                                                    PV.Farm
                                            WHERE
                                                    PV.Farm.FarmId IN (SELECT Id FROM @FarmIds)
                                                    AND
                                                    PV.Farm.DomainId = @DomainId
                                            )
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";
                        try
                        {

                            using Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(SQLQuery);
                            //Alimentation des paramètres sql
                            command.Parameters.Clear();
                            command.Parameters.Add(
                                SqlQueryService.CreateGuidTableParameter(
                                                                    "@FarmIds",
                                                                    (setting as DefaultFilterSettings).FarmIds
                                                                    ));
                            command.Parameters.Add(
                                    SqlQueryService.CreateDomainIdParameter());
                            // A warning is added only when none of the ids match. Example: FarmIds
                            // {A, B} with A gone and B present gives 1 and no warning; with both
                            // gone it gives 0 and a DescriptionDataDeleted warning. This check
                            // does not depend on the caller kind.
                            if ((int)command.ExecuteScalar() <= 0)
                            {
                                // The warning carries the DescriptionDataDeleted kind and is
                                // attached to the setting itself.
                                businessResult.AddWarning<SettingsBase>(() => setting, BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted, "");
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException)
                        {
                            // Rethrown unchanged; the using blocks still dispose the command and
                            // the connection.
                            throw;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Vérification de l'unicité pour les paramètres de type <see cref="ActionDomainSettings"/>
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public static void CheckActionDomainSettingsUnicity(IEnumerable<SettingsBase> settings, Connect connect, BusinessResult businessResult)
        {
            //Init Interne SQL
            string SQLQuery;
            Connect connectLocal = null;
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Same borrowing pattern as the instance checks; being static, this method and the
            // next one need no SettingsRuleService instance.
            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                foreach (var setting in settings)
                {
                    if (setting is ActionDomainSettings)
                    {
                        // The query has no per-setting parameter: it only asks whether any
                        // ActionDomainSettings row exists in the domain, so every
                        // ActionDomainSettings in the collection gets the same answer and, for a
                        // Synchro caller, its own copy of the warning.
                        SQLQuery = @"  IF EXISTS ( SELECT PV.ActionDomainSettings.Id   
                                                FROM PV.ActionDomainSettings
                                                WHERE PV.ActionDomainSettings.DomainId = @DomainId)
                                    SELECT 1 ELSE SELECT 0;";
                        using Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(SQLQuery);
                        {
                            try
                            {
                                //Alimentation des paramètres sql
                                command.Parameters.Add(
                                    SqlQueryService.CreateDomainIdParameter());

                                if ((int)command.ExecuteScalar() > 0 &&
                                    ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchro)
                                {
                                    businessResult.AddWarning<SettingsBase>(() => setting, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Settings.Message.SettingsUnicityWarning");
                                }
                            }
                            catch (Microsoft.Data.SqlClient.SqlException)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
                throw;
            }
            finally
            {
                // Releases the connection whether or not a query failed.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// Vérification de l'unicité pour les paramètres de type <see cref="ActionUserSettings"/>
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public static void CheckActionUserSettingsUnicity(IEnumerable<SettingsBase> settings, Connect connect, BusinessResult businessResult)
        {
            //Init Interne SQL
            string SQLQuery;
            Connect connectLocal = null;
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                foreach (var setting in settings)
                {
                    if (setting is ActionUserSettings)
                    {
                        // Keyed on ThirdId within the domain; an existing row for that third makes
                        // the scalar below return 1.
                        SQLQuery = @"IF EXISTS (SELECT
                                                PV.ActionUserSettings.Id   
                                            FROM
                                                PV.ActionUserSettings
                                            WHERE
                                                PV.ActionUserSettings.ThirdId = @ThirdId
                                                AND
                                                PV.ActionUserSettings.DomainId = @DomainId)
                            SELECT 1 ELSE SELECT 0;";
                        using Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(SQLQuery);
                        {
                            try
                            {
                                //Alimentation des paramètres sql
                                command.Parameters.Add(
                                    SqlQueryService.CreateNullableGuidParameter("@ThirdId", (setting as ActionUserSettings).ThirdId));
                                command.Parameters.Add(
                                    SqlQueryService.CreateDomainIdParameter());

                                // The unicity warning is raised only for a Synchro caller, as in
                                // the Printing and ActionDomain checks.
                                if ((int)command.ExecuteScalar() > 0 &&
                                    ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchro)
                                {
                                    businessResult.AddWarning<SettingsBase>(() => setting, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Settings.Message.SettingsUnicityWarning");
                                }
                            }
                            catch (Microsoft.Data.SqlClient.SqlException)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException)
            {
                throw;
            }
            finally
            {
                // Paired with GetConnectLocal at the top.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        /// <summary>
        /// Vérification de l'unicité pour les paramètres de type <see cref="PlotUserSettings"/>
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult CheckPlotUserSettingsUnicity(IEnumerable<SettingsBase> settings, Connect connect)
        {
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            // This check builds and returns its own result instead of taking one from the caller.
            var businessResult = new BusinessResult();
            // Where is lazy, so the filter runs once for Any and again for the foreach; the source
            // must support being enumerated twice.
            var filteredSettings = settings.Where(item => item is PlotUserSettings);
            // Returns at once with an empty result when no PlotUserSettings are present, so no
            // session is created.
            if (!filteredSettings.Any()) return businessResult;

            // The session receives the caller's connect and this same businessResult, together
            // with SqlDataExceptionHandler as its type argument.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Same IF EXISTS shape as the other checks, keyed on ThirdId within the domain;
                // being const, the text is shared by every iteration.
                const string SQLQuery = @"
IF EXISTS (
    SELECT Id
    FROM PV.PlotUserSettings
    WHERE ThirdId = @ThirdId AND DomainId = @DomainId)
SELECT 1 ELSE SELECT 0;";
                foreach (var setting in filteredSettings)
                {
                    // Stops as soon as the result is no longer a success, so settings after that
                    // point are not queried.
                    if (!businessResult.IsSuccess) break;
                    // Commands come from the session rather than from a Connect, which is why no
                    // try/catch surrounds them here.
                    using (var command = session.CreateSqlCommand(SQLQuery))
                    {
                        //Alimentation des paramètres sql
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", (setting as PlotUserSettings).ThirdId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The session's ExecuteScalar returns a wrapper, and the (int) cast
                        // applies to its CommandResult; a 1 together with a Synchro caller adds
                        // the warning.
                        if ((int)command.ExecuteScalar().CommandResult > 0 &&
                            ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchro)
                        {
                            businessResult.AddWarning<SettingsBase>(() => setting, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Settings.Message.SettingsUnicityWarning");
                        }
                    }
                }

                // Complete is called only when the result is still a success; the session is
                // disposed either way when the using block ends.
                if (businessResult.IsSuccess) session.Complete();
            }

            // Returned on both the early path and the full path, so the caller always receives a
            // result object.
            return businessResult;
        }


        /// <summary>
        /// Vérification de l'unicité pour les paramètres de type <see cref="DefaultFilterSettings"/>
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="businessResult"></param>
        public static void CheckDefaultFilterSettingsUnicity(SettingsBaseCollection settings, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(settings, nameof(settings));
            // As with the linked-data check, the out result always starts empty.
            businessResult = new BusinessResult();
            string SQLQuery;
            // Opens its own connection; the using block closes it even when a query throws.
            using (Connect connect = new Connect())
            {
                connect.Open();
                foreach (var setting in settings)
                {
                    if (setting is DefaultFilterSettings)
                    {
                        // Keyed on ThirdId within the domain, like the Printing and ActionUser
                        // checks.
                        SQLQuery = @"IF EXISTS (SELECT
                                                PV.DefaultFilterSettings.Id   
                                            FROM
                                                PV.DefaultFilterSettings
                                            WHERE
                                                PV.DefaultFilterSettings.ThirdId = @ThirdId
                                                AND
                                                PV.DefaultFilterSettings.DomainId = @DomainId)
                            SELECT 1 ELSE SELECT 0;";
                        using Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(SQLQuery);
                        {
                            try
                            {
                                //Alimentation des paramètres sql
                                command.Parameters.Add(
                                    SqlQueryService.CreateNullableGuidParameter("@ThirdId", (setting as DefaultFilterSettings).ThirdId));
                                command.Parameters.Add(
                                    SqlQueryService.CreateDomainIdParameter());

                                // There is no caller-kind test here: any existing row for the
                                // third raises the unicity warning, whichever service called.
                                if ((int)command.ExecuteScalar() > 0)
                                {
                                    businessResult.AddWarning<SettingsBase>(() => setting, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Settings.Message.SettingsUnicityWarning");
                                }
                            }
                            catch (Microsoft.Data.SqlClient.SqlException)
                            {
                                // Rethrown unchanged so the caller sees the SQL error; the using
                                // blocks dispose the command and the connection on the way out.
                                throw;
                            }
                        }
                    }
                }
            }
        }
    }
}
