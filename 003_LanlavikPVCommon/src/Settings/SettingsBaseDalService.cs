/*
 * Base class for settings data-access services: each subclass overrides LoadDataBaseSettings,
 * SaveDataBaseSettings and Delete for its own table. This class turns a PVContextLevel into the
 * third id and domain id those hooks receive. Loading tries levels from most to least specific:
 * User (current third, current domain), then Domain (null third, current domain), then Lanlavik
 * (null third, domain from PVContextService.GetLanlavikDomain). It stops at the first level that
 * yields settings. When those settings come from a level other than the one requested, they get a
 * new SettingsId, so a later save writes a new row for the requested level instead of the
 * inherited one. Two parallel families of overloads exist, one returning results and one using out
 * BusinessResult; the base hooks do nothing and return empty results.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.Transactions;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// D.A.L. commun des paramètres.
    /// </summary>
    public abstract class SettingsBaseDalService : ISettingsLoader
    {
        #region Abstract

        /// <summary>
        /// Each subclass removes its settings rows for the given thirds; DeleteSettings below is a
        /// shared helper for this.
        /// </summary>
        public abstract void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult);

        // Virtual: settings kinds without client-level rows (economic, printing...) do not override them.
        public virtual SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        { businessResult = new BusinessResult(); return new SettingsBaseCollection(); }

        /// <summary>
        /// The default ignores the collection and reports success.
        /// </summary>
        public virtual void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        { businessResult = new BusinessResult(); }

        #endregion

        #region Delete
        /// <summary>
        /// Shared delete for a settings table: removes the current domain's rows whose ThirdId is
        /// in thirdIds. tableName is formatted into the SQL text as is, not bound as a parameter,
        /// so it must be a table name such as PV.EconomicUserSettings.
        /// </summary>
        protected void DeleteSettings<TSettings, TSqlDataExceptionHandler>(List<Guid> thirdIds, string tableName, Connect connect, BusinessResult businessResult)
            where TSettings : SettingsBase
            where TSqlDataExceptionHandler : SqlDataExceptionHandler<TSettings>, new()
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // The scope option is derived from connect by DalHelper. The scope is completed below
            // only when no violation was recorded.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                SqlCommand cmd;
                // GetConnectLocal is paired with DisposeConnectLocal in the finally block, so the
                // local connection is released whether the command succeeds or throws.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    string query = String.Format(
CultureInfo.InvariantCulture,
@" DELETE {0} 
                                  WHERE {0}.DomainId = @DomainId
                                  AND {0}.ThirdId IN (Select id FROM @thirdIds);",
                  tableName);
                    using (cmd = connectLocal.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    var sqlDataExceptionHandler = new TSqlDataExceptionHandler();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (!businessResult.HasViolations())
                {
                    scope.Complete();
                }
            }
        }
        #endregion

        #region Load

        #region ISettingsLoader Members

        /// <summary>
        /// Virtual call to load Settings from Database
        /// <remarks>This method is allways called within a transaction scope.</remarks>
        /// </summary>
        /// <param name="level"></param>
        ///<param name="thirdId">Tiers nullable : clé en base pour les profils</param>
        /// <param name="domainId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public virtual SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // The base version returns null, meaning "no settings at this level", so a subclass
            // that does not override it makes every level fall through.
            businessResult = new BusinessResult();
            return null;
        }

        /// <summary>
        /// Virtual call to load Settings from Database MWC
        /// <remarks>This method is allways called within a transaction scope.</remarks>
        /// </summary>
        /// <param name="level"></param>
        /// <param name="param"></param>
        /// <param name="clientNumber"></param>
        /// <param name="thirdId">Tiers nullable : clé en base pour les profils</param>
        /// <returns></returns>
        public virtual BusinessResult<Common.Settings.SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            // The base version returns a new result with no value assigned, which the
            // result-returning LoadSettings treats as nothing found.
            return new BusinessResult<Common.Settings.SettingsBase>();
        }

        /// <summary>
        /// Virtual call to save Settings to Database
        /// <remarks>This method is allways called within a transaction scope.</remarks>
        /// </summary>
        /// <param name="level"></param>
        ///<param name="thirdId">Tiers nullable : clé en base pour les profils</param>
        /// <param name="domainId"></param>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public virtual void SaveDataBaseSettings(
            PVContextLevel level,
            Guid? thirdId,
            int domainId,
            SettingsBase settings,
            Connect connect,
            out BusinessResult businessResult)
        {
            // The base save writes nothing and reports success.
            businessResult = new BusinessResult();
        }

        /// <summary>
        /// Virtual call to save Settings to Database MWC
        /// <remarks>This method is allways called within a transaction scope.</remarks>
        /// </summary>
        /// <param name="level"></param>
        /// <param name="thirdId">Tiers nullable : clé en base pour les profils</param>
        /// <param name="domainId"></param>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        public virtual BusinessResult SaveDataBaseSettings(
            PVContextLevel level,
            Guid? thirdId,
            int domainId,
            SettingsBase settings,
            Lanlavik.Progiciel.Data.Connect connect)
        {
            // The base save writes nothing and returns an empty result.
            return new BusinessResult();
        }

        /// <summary>
        /// Load the settings into data base, and defines a new SettingsId for them if they are not coming from Data Base.
        /// "param" is used for BackgTask-Settings loading option.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public BusinessResult<SettingsBase> LoadSettings(PVContextLevel level, object param)
        {
            // Same cascade as the three-argument overload, with no connection supplied.
            return LoadSettings(level, param, null);
        }

        /// <summary>
        /// Load the settings into data base, and defines a new SettingsId for them if they are not coming from Data Base.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public BusinessResult<SettingsBase> LoadSettings(PVContextLevel level)
        {
            // Same cascade with neither param nor connection.
            return LoadSettings(level, null, null);
        }

        /// <summary>
        /// Result-returning cascade. It tries User only when User is requested, Domain when User or
        /// Domain is requested, and Lanlavik for any of those three. Other levels load nothing. For
        /// example, a Domain request with no domain row but a Lanlavik row returns the Lanlavik
        /// settings with a new SettingsId.
        /// </summary>
        public BusinessResult<SettingsBase> LoadSettings(PVContextLevel levelToLoad, object param, Connect connect)
        {
            BusinessResult<SettingsBase> businessResult = new BusinessResult<SettingsBase>();
            BusinessResult pvBr = new BusinessResult();

            // row records which level produced the current value; it is compared with the
            // requested level at the end.
            PVContextLevel row = PVContextLevel.None;

            if (levelToLoad == PVContextLevel.User)
            {
                row = PVContextLevel.User;
                // GetCurrentThird records its own errors in pvBr, which is checked together with
                // the load result before falling back.
                businessResult = this.LoadDataBaseSettings(PVContextLevel.User, param, PVContextService.GetCurrentThird(connect, pvBr), ServiceContext.Current.DomainId, connect);
            }

            if (!pvBr.HasViolations() && !businessResult.HasViolations())
            {
                if (businessResult.Value == null)
                {
                    // A Lanlavik request skips the Domain query and goes straight to the Lanlavik
                    // level.
                    if (levelToLoad == PVContextLevel.User || levelToLoad == PVContextLevel.Domain)
                    {
                        row = PVContextLevel.Domain;
                        businessResult = this.LoadDataBaseSettings(PVContextLevel.Domain, param, null, ServiceContext.Current.DomainId, connect);
                    }

                    if (!businessResult.HasViolations() && businessResult.Value == null)
                    {
                        if (levelToLoad == PVContextLevel.User || levelToLoad == PVContextLevel.Domain || levelToLoad == PVContextLevel.Lanlavik)
                        {
                            row = PVContextLevel.Lanlavik;
                            // GetLanlavikDomain replaces pvBr through its out parameter, so
                            // earlier pvBr content is dropped here.
                            businessResult = this.LoadDataBaseSettings(PVContextLevel.Lanlavik, param, null, PVContextService.GetLanlavikDomain(out pvBr), connect);
                        }

                        if (!pvBr.HasViolations() && !businessResult.HasViolations())
                        {
                            if (businessResult.Value == null)
                            {
                                // Nothing was found at any level: row becomes None and the result
                                // carries no value.
                                row = PVContextLevel.None;
                            }
                        }
                        else
                        {
                            // Errors from the context lookups are merged into the returned result.
                            businessResult.Merge(pvBr);
                        }
                    }
                }
            }
            else
            {
                businessResult.Merge(pvBr);
            }

            // A value inherited from another level gets a fresh id. With User requested and a user
            // row found, row is User and the id is kept.
            if (levelToLoad != row && businessResult.Value != null)
            {
                businessResult.Value.SettingsId = Guid.NewGuid();
            }

            return businessResult;
        }

        public SettingsBase LoadSettings(PVContextLevel level, out BusinessResult businessResult)
        {
            return LoadSettings(level, null, out businessResult);
        }

        /// <summary>
        /// Out-parameter cascade with one more step than the result-returning overload. If nothing
        /// exists at Lanlavik and User was not requested, it also tries the current third's User
        /// row. If that still finds nothing without errors, it throws, so on a successful run it
        /// never returns null; it can return null only when violations were recorded.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel levelToLoad, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BusinessResult pvBr = new BusinessResult();
            SettingsBase settings = null;

            PVContextLevel row = PVContextLevel.None;

            if (levelToLoad == PVContextLevel.User)
            {
                row = PVContextLevel.User;
                // Each load assigns businessResult through out, replacing the previous one, so
                // only the last load's errors, plus any merged pvBr, are returned.
                settings = this.LoadDataBaseSettings(PVContextLevel.User, PVContextService.GetCurrentThird(connect, pvBr), ServiceContext.Current.DomainId, connect, out businessResult);
            }

            if (!pvBr.HasViolations() && !businessResult.HasViolations())
            {
                if (settings == null)
                {
                    if (levelToLoad == PVContextLevel.User || levelToLoad == PVContextLevel.Domain)
                    {
                        row = PVContextLevel.Domain;
                        settings = this.LoadDataBaseSettings(PVContextLevel.Domain, null, ServiceContext.Current.DomainId, connect, out businessResult);
                    }

                    if (!businessResult.HasViolations() && settings == null)
                    {
                        if (levelToLoad == PVContextLevel.User || levelToLoad == PVContextLevel.Domain || levelToLoad == PVContextLevel.Lanlavik)
                        {
                            row = PVContextLevel.Lanlavik;
                            settings = this.LoadDataBaseSettings(PVContextLevel.Lanlavik, null, PVContextService.GetLanlavikDomain(out pvBr), connect, out businessResult);
                        }

                        if (!pvBr.HasViolations() && !businessResult.HasViolations())
                        {
                            if (settings == null)
                            {
                                // For example, a Domain request with no Domain or Lanlavik row but
                                // an existing User row returns that row with a new SettingsId,
                                // because row (User) differs from the request.
                                if (levelToLoad != PVContextLevel.User)
                                {
                                    row = PVContextLevel.User;
                                    settings = this.LoadDataBaseSettings(PVContextLevel.User, PVContextService.GetCurrentThird(connect, pvBr), ServiceContext.Current.DomainId, connect, out businessResult);
                                }
                                if (!pvBr.HasViolations() && !businessResult.HasViolations())
                                {
                                    if (settings == null)
                                    {
                                        row = PVContextLevel.None;
                                        // Reached only when every tried level returned null
                                        // without errors.
                                        throw new Exception("SettingsBaseDalService.LoadSettings : any model corresponding to current user.");
                                    }
                                }
                                else
                                {
                                    businessResult.Merge(pvBr);
                                }
                            }
                        }
                        else
                        {
                            businessResult.Merge(pvBr);
                        }
                    }
                }
            }
            else
            {
                businessResult.Merge(pvBr);
            }

            if (levelToLoad != row && settings != null)
            {
                settings.SettingsId = Guid.NewGuid();
            }

            return settings;
        }

        #endregion

        #endregion

        #region Save
        /// <summary>
        /// Maps the level to its key pair, then delegates to the result-returning
        /// SaveDataBaseSettings with a null connection. Lanlavik gives (null third, Lanlavik
        /// domain), Domain gives (null, current domain), and User gives (current third, current
        /// domain). Any other level returns an empty successful result and saves nothing.
        /// </summary>
        public BusinessResult SaveSettings(SettingsBase settings, PVContextLevel level)
        {
            BusinessResult businessResult = new BusinessResult();
            Guid? thirdId;
            int domainId;
            switch (level)
            {
                case PVContextLevel.Lanlavik:
                    thirdId = null;
                    // GetLanlavikDomain replaces businessResult through out; its violations stop
                    // the save below.
                    domainId = PVContextService.GetLanlavikDomain(out businessResult);
                    break;
                case PVContextLevel.Domain:
                    thirdId = null;
                    domainId = ServiceContext.Current.DomainId;
                    break;
                case PVContextLevel.User:
                    thirdId = PVContextService.GetCurrentThird(null, businessResult);
                    domainId = ServiceContext.Current.DomainId;
                    break;
                default:
                    return businessResult;
            }

            if (!businessResult.HasViolations())
            {
                // The save result replaces businessResult entirely rather than being merged.
                businessResult = this.SaveDataBaseSettings(level, thirdId, domainId, settings, null);
            }
            return businessResult;
        }

        /// <summary>
        /// Save the Settings in data base in the current level
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="level"></param>
        /// <param name="br"></param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, out BusinessResult br)
        {
            // Delegates with no connection, so the session in the four-argument overload supplies
            // one.
            br = new BusinessResult();
            SaveSettings(settings, level, (Lanlavik.Data.ConnectBase)null, br);
        }

        /// <summary>
        /// Save the Settings in data base in the current level
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="level"></param>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, ConnectBase connect, BusinessResult br)
        {
            Guid? thirdId;
            int domainId;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                BusinessResult pvBr = null;
                switch (level)
                {
                    case PVContextLevel.Lanlavik:
                        thirdId = null;
                        domainId = PVContextService.GetLanlavikDomain(session.Connection.CurrentConnection, out pvBr);
                        br.Merge(pvBr);
                        break;
                    case PVContextLevel.Domain:
                        thirdId = null;
                        domainId = ServiceContext.Current.DomainId;
                        break;
                    case PVContextLevel.User:
                        // The as cast gives null when the session's connection is not a Connect,
                        // and that null is what GetCurrentThird then receives.
                        thirdId = PVContextService.GetCurrentThird(session.Connection as Connect, br);
                        domainId = ServiceContext.Current.DomainId;
                        break;
                    default:
                        throw new InvalidOperationException("SettingsBaseDalService.SaveSettings : level is unapropriated");
                }

                // Returning here disposes the session without completing it, so nothing is
                // committed when the key lookup failed.
                if (!br.IsSuccess)
                {
                    return;
                }

                // This out-parameter hook is the one subclasses such as
                // EconomicUserSettingsDalService override; its errors are merged into br before
                // the commit check.
                this.SaveDataBaseSettings(level, thirdId, domainId, settings, session.Connection as Connect, out pvBr);
                br.Merge(pvBr);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
        #endregion

        /// <summary>
        /// Indique si un niveau  de paramétrage particulier possède déja des paramètres.
        /// </summary>
        /// <param name="level">niveau de paramétrage géré.</param>
        /// <param name="settingsTableName">Table des paramètres</param>
        /// <returns></returns>
        protected bool ContextLevelAlreadyHasSettings(PVContextLevel level, string settingsTableName, out BusinessResult businessResult)
        {
            // Checks whether the given settings table already has a row for the level. It uses its
            // own new Connect inside a RequiresNew transaction scope, so the check runs apart from
            // any transaction of the caller.
            ParameterHelper.CheckNullParameter(settingsTableName, "settingsTableName");

            businessResult = new BusinessResult();
            bool ret = true;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                Connect connect = new Connect();
                try
                {
                    connect.Open();
                    #region Creation de la requete
                    // The table name is concatenated into the SQL. User filters on the current
                    // third; other levels look for the null-ThirdId row.
                    string query = "IF EXISTS (SELECT Id \r\n"
                                 + "                                                    FROM " + settingsTableName + "\r\n"
                                 + "                                                    WHERE ThirdId " + ((level == PVContextLevel.User) ? "= @ThirdId " : "IS NULL ") + " AND DomainId = @DomainId)\r\n"
                                 + "                                        SELECT 1\r\n"
                                 + "                                        ELSE\r\n"
                                 + "                                        SELECT 0;";
                    #endregion

                    #region Mise en place des parametres
                    SqlCommand cmd = connect.CreateSqlCommand(query);
                    if (level == PVContextLevel.User)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", PVContextService.GetCurrentThird(connect, businessResult)));
                    }

                    // User and Domain bind the current domain; Lanlavik binds the domain id
                    // produced by CreateLanlavikDomainIdParameter.
                    if (level == PVContextLevel.User || level == PVContextLevel.Domain)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", ServiceContext.Current.DomainId));
                    }
                    if (level == PVContextLevel.Lanlavik)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    }
                    #endregion

                    #region Determiniation de la valeur
                    // The IF EXISTS batch returns 1 or 0 as an int, so any non-zero value means a
                    // row exists.
                    if ((Int32)cmd.ExecuteScalar() == 0)
                    {
                        ret = false;
                    }
                    else
                        ret = true;

                    #endregion
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    // The connection opened here is disposed in every case, including when the
                    // query throws.
                    if (connect != null)
                        connect.Dispose();
                }
            }

            return ret;
        }
    }
}
