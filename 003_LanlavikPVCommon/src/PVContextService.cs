/*
 * Reads facts about the caller's context from the PV schema: the Id of the domain flagged
 * IsLanlavikDomain, a culture derived from that Id, and the current user's third Id, third name,
 * login, administrator status and e-mail. GetLanlavikDomain keeps a process-wide cache keyed by
 * ServiceContext.Current.DomainId and guarded by a reader-writer lock. GetLanlavikDomainLanguage
 * builds on that cache. The user methods read ServiceContext.Current.UserId and parse it as a Guid
 * when they use it. Where SQL errors are caught here, they are analyzed into the given
 * BusinessResult by SqlDataExceptionHandler and then rethrown.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Transactions;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Service de contexte
    /// </summary>
    public class PVContextService : ServiceBase
    {
        /// <summary>
        /// Maps a context DomainId to the Lanlavik domain Id found for it; being static, it is
        /// shared by every caller in the process, and nothing in this class removes entries.
        /// </summary>
        private static Dictionary<int, int> _lanlavikDomainIdCache = new Dictionary<int, int>();
        /// <summary>
        /// Guards _lanlavikDomainIdCache so that many lookups can run together while an insert
        /// takes the exclusive write lock.
        /// </summary>
        private static ReaderWriterLockSlim _cacheLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Retourne l'Id du Domaine correspondant à l'Agence mère du groupe
        /// </summary>
        public static int GetLanlavikDomain(out BusinessResult businessResult)
        {
            // Passing null makes the other overload open and dispose a Connect of its own.
            return GetLanlavikDomain(null, out businessResult);
        }

        /// <summary>
        /// Retourne l'Id du Domaine correspondant à l'Agence mère du groupe
        /// </summary>
        public static int GetLanlavikDomain(SqlConnection sqlConnect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Null when there is no current ServiceContext or it has no DomainId; in that case the
            // cache is neither read nor filled, and every call runs the query.
            int? domainId = ServiceContext.Current?.DomainId;
            int lanlavikDomainId = 0;
            bool foundInCache = false;

            if (domainId.HasValue)
            {
                try
                {
                    _cacheLock.EnterReadLock();
                    // On a hit, lanlavikDomainId already holds the cached value and the database
                    // is not touched.
                    foundInCache = _lanlavikDomainIdCache.TryGetValue(domainId.Value, out lanlavikDomainId);
                }
                finally
                {
                    _cacheLock.ExitReadLock();
                }
            }

            if (foundInCache)
            {
                return lanlavikDomainId;
            }

            bool closeConnect = false;

            // The query is the same for every caller; only the first row read is used, and if no
            // row comes back the method returns 0.
            string sqlCmd = "SELECT Id FROM PV.Domain WHERE IsLanlavikDomain = 1;";

            // The read runs in a new scope of its own (RequiresNew), so it does not join a
            // transaction the caller may have open.
            using (TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                if (sqlConnect != null)
                {
                    try
                    {
                        // A connection the caller left open is used as is and stays open; only a
                        // connection opened here is closed afterwards, which closeConnect records.
                        if (sqlConnect.State != ConnectionState.Open)
                        {
                            sqlConnect.Open();
                            closeConnect = true;
                        }

                        using (SqlCommand sqlCommand = new SqlCommand())
                        {
                            sqlCommand.CommandText = sqlCmd;
                            sqlCommand.Connection = sqlConnect;

                            using (SqlDataReader dr = sqlCommand.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    lanlavikDomainId = SqlQueryService.GetIntFromDataReader(dr, "Id");
                                }
                            }
                        }

                        if (closeConnect)
                        {
                            sqlConnect.Close();
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // The SQL error is recorded in businessResult before the exception goes
                        // back to the caller, so a caller that catches it can still read the
                        // details.
                        new SqlDataExceptionHandler<object>().Analyze(sqlEx, businessResult);
                        throw;
                    }
                }
                else
                {
                    // With no connection supplied, a Connect is opened for this call and disposed
                    // at the end of the using block.
                    using (Connect connect = new Connect())
                    {
                        try
                        {
                            connect.Open();

                            using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlCmd))
                            {
                                using (SqlDataReader dr = sqlCommand.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        lanlavikDomainId = SqlQueryService.GetIntFromDataReader(dr, "Id");
                                    }
                                }
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(sqlEx, businessResult);
                            throw;
                        }
                    }
                }
            }

            // Only a successful lookup under a known DomainId is cached; a 0 from an empty result
            // is stored like any other value.
            if (businessResult.IsSuccess && domainId.HasValue)
            {
                try
                {
                    _cacheLock.EnterWriteLock();
                    // Another thread may store the same key between the release of the read lock
                    // and the taking of the write lock, so the key is checked again before Add,
                    // which would throw on a duplicate.
                    if (!_lanlavikDomainIdCache.ContainsKey(domainId.Value))
                    {
                        _lanlavikDomainIdCache.Add(domainId.Value, lanlavikDomainId);
                    }
                }
                finally
                {
                    _cacheLock.ExitWriteLock();
                }
            }

            return lanlavikDomainId;
        }

        /// <summary>
        /// Retourne la culture de l'Agence Mère Lanlavik.
        /// </summary>
        public static BusinessResult<CultureInfo> GetLanlavikDomainLanguage()
        {
            BusinessResult<CultureInfo> businessResult = new BusinessResult<CultureInfo>();

            string cultureRegion;
            string cultureLanguage;
            string cultureName = "{0}-{1}";

            BusinessResult result;
            // This overload opens its own connection when needed and returns the cached value when
            // one exists for the current DomainId.
            int lanlavikDomain = GetLanlavikDomain(out result);

            businessResult.Merge(result);

            // On failure the result comes back with its violations and no culture in Value.
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // Any Id not listed as a case, including 0, falls to the default branch and yields
            // French, "fr-FR".
            switch (lanlavikDomain)
            {
                default:
                    //France
                    cultureLanguage = "FR";
                    cultureRegion = "fr";
                    break;
                case 102:
                    //Angleterre
                    cultureLanguage = "GB";
                    cultureRegion = "en";
                    break;
                case 103:
                    //Belgique flamande
                    cultureLanguage = "BE";
                    cultureRegion = "nl";
                    break;
                case 104:
                    //Belgique wallonne
                    cultureLanguage = "BE";
                    cultureRegion = "fr";
                    break;
                case 105:
                    //Suisse francophone
                    cultureLanguage = "CH";
                    cultureRegion = "fr";
                    break;
                case 106:
                    //Canada francophone
                    cultureLanguage = "CA";
                    cultureRegion = "fr";
                    break;
                case 8482:
                    //Roumanie
                    cultureLanguage = "RO";
                    cultureRegion = "ro";
                    break;
                case 109:
                    //Italie
                    cultureLanguage = "IT";
                    cultureRegion = "it";
                    break;
                case 110:
                    //Espagne
                    cultureLanguage = "ES";
                    cultureRegion = "es";
                    break;
                case 111:
                    //Portugal
                    cultureLanguage = "PT";
                    cultureRegion = "pt";
                    break;
                // Ids 7836 and 19325 produce "en-CA" and "de-CH" through the same format.
                case 7836:
                    cultureLanguage = "CA";
                    cultureRegion = "en";
                    break;
                case 19325:
                    cultureLanguage = "CH";
                    cultureRegion = "de";
                    break;
            }

            // cultureName puts cultureRegion first and cultureLanguage second, so case 104 turns
            // "fr" and "BE" into "fr-BE".
            businessResult.Value = new CultureInfo(string.Format(CultureInfo.InvariantCulture, cultureName, cultureRegion, cultureLanguage));

            return businessResult;
        }

        /// <summary>
        /// Récupère l'ID du tiers du contact associé à l'utilisateur courant (si un tiers est associé).
        /// </summary>
        /// <param name="connect">connecteur</param>
        /// <param name="businessResult">businessResult</param>
        /// <returns>ID du tiers du contact associé à l'utilisateur courant</returns>
        public static Guid GetCurrentThird(ConnectBase connect, BusinessResult businessResult)
        {
            // Stays Guid.Empty when the context has no UserId or when no third row matches.
            Guid? userThirdId = Guid.Empty;

            // A null businessResult is replaced by a local instance, so the caller then sees SQL
            // errors only through the rethrown exception.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (!string.IsNullOrEmpty(ServiceContext.Current.UserId))
            {
                // DalHelper picks the scope option from connect and supplies the connection to
                // use; in the finally block, DisposeConnectLocal gets both the local and the
                // caller's connection.
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        string sqlCmd = @"SELECT PV.Third.Id as ThirdId 
                                     FROM PV.Third 
                                     WHERE PV.Third.UserId = @UserId
                                     AND PV.Third.DomainId = @DomainId;";

                        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlCmd))
                        {
                            sqlCommand.Parameters.Clear();
                            // new Guid throws FormatException when UserId is not a Guid string.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new Guid(ServiceContext.Current.UserId)));
                            // The third must belong to the current domain as well as to the user.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));

                            // ExecuteScalar returns null when no row matches, and the Guid? cast
                            // keeps that null; the check below turns it into Guid.Empty.
                            userThirdId = (Guid?)sqlCommand.ExecuteScalar();
                            if (!businessResult.HasViolations())
                            {
                                // The scope completes only when businessResult has no violations.
                                ts.Complete();
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlEx, businessResult);
                        throw;
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }

            if (!userThirdId.HasValue)
            {
                userThirdId = Guid.Empty;
            }

            return userThirdId.Value;
        }

        /// <summary>
        /// Récupère le Nom du tiers du contact associé à l'utilisateur courant (si un tiers est associé).
        /// </summary>
        /// <param name="connect">connecteur</param>
        /// <returns>Nom du tiers du contact associé à l'utilisateur courant</returns>
        public static BusinessResult<string> GetCurrentThirdName(ConnectBase connect)
        {
            BusinessResult<string> businessResult = new BusinessResult<string>();
            businessResult.Value = string.Empty;

            Guid userId = new Guid(ServiceContext.Current.UserId);

            // Unlike GetCurrentThird, this query has no DomainId filter, so the first row returned
            // for the user is used whatever its domain.
            string sqlCmd = "SELECT PV.Third.Name as ThirdName FROM PV.Third WHERE PV.Third.UserId = @UserId;";

            // The session works on the caller's connect and reports errors into businessResult
            // through SqlDataExceptionHandler.
            using (DataAccessSession<SqlDataExceptionHandler<object>> bsess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (Data.SqlClient.DataAccessCommand command = bsess.CreateSqlCommand(sqlCmd))
                {
                    command.SetParam("@UserId", userId);

                    businessResult.Value = command.ExecuteScalar().CommandResultAsString;
                }

                // The session is completed only when the read succeeded and found a non-empty
                // name.
                if (businessResult.IsSuccess && !businessResult.Value.IsNullOrEmpty())
                {
                    bsess.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Récupère le code de l'utilisateur courant
        /// </summary>
        /// <returns> code de l'utilisateur courant</returns>
        public static string GetCurrentUserCode(ConnectBase connect, BusinessResult businessResult)
        {
            string userCode = string.Empty;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // With no UserId in the context, an empty code comes back and the database is not
            // touched.
            if (string.IsNullOrEmpty(ServiceContext.Current.UserId))
            {
                return userCode;
            }

            // Reads the login of the user, limited to the current domain.
            string sqlCmd = @"SELECT PV.Users.Login as UserCode 
                                     FROM PV.Users 
                                     WHERE PV.Users.Id = @UserId
                                     AND PV.Users.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> bsess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (Data.SqlClient.DataAccessCommand command = bsess.CreateSqlCommand(sqlCmd))
                {
                    command.ClearParams();
                    command.SetParam("@UserId", new Guid(ServiceContext.Current.UserId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));

                    using (Data.SqlClient.DataAccessScalarResult rsScalar = command.ExecuteScalar())
                    {
                        userCode = rsScalar.CommandResultAsString;
                    }
                }

                // Completion depends on businessResult having no violations; the code read is
                // returned either way.
                if (!businessResult.HasViolations()) bsess.Complete();
            }

            return userCode;
        }

        /// <summary>
        /// Detecte si l'utilisateur courant est administrateur
        /// </summary>
        /// <returns>true si l'utilisateur courant est administrateur, false sinon</returns>
        public static bool GetCurrentUserIsAdmin(ConnectBase connect, BusinessResult businessResult)
        {
            bool status = false;
            // Passes the check to ComputeRightDalService with the current UserId parsed as a Guid.
            status = Lanlavik.PV.Common.Right.ComputeRightDalService.CheckUserAdministrator(new Guid(ServiceContext.Current.UserId), connect, businessResult);
            return status;
        }

        /// <summary>
        /// Retourne l'adresse de l'utilisteur courant.
        /// </summary>
        public static string GetCurrentUserMail(ConnectBase connect, BusinessResult br)
        {
            string userMail = string.Empty;

            // The address comes from the third linked to the user, with no domain filter.
            string sqlCmd = "SELECT PV.Third.EmailAddress FROM PV.Third WHERE PV.Third.UserId = @UserId;";

            // br is used directly, so it must not be null here, unlike GetCurrentThird and
            // GetCurrentUserCode, which put a new BusinessResult in place of a null one.
            using (DataAccessSession<SqlDataExceptionHandler<object>> bsess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (Data.SqlClient.DataAccessCommand command = bsess.CreateSqlCommand(sqlCmd))
                {
                    command.SetParam("@UserId", new Guid(ServiceContext.Current.UserId));

                    userMail = command.ExecuteScalar().CommandResultAsString;
                }
                // Completes only on success; the address read is returned in either case.
                if (br.IsSuccess)
                {
                    bsess.Complete();
                }
            }
            return userMail;
        }
    }
}
