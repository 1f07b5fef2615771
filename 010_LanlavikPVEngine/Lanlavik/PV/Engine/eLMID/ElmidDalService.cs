/*
 * Reads and writes a user's sign-in row in PV.ElmidUser for the current domain, each call inside
 * its own DataAccessSession that is handed the returned BusinessResult. LoadElmidUser looks the
 * row up for the user id it is given, while SaveElmidUser always writes for the user of the
 * current service context. Both methods call session.Complete only while the result is still
 * successful.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.eLMID;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Engine.eLMID
{
    /// <summary>
    /// The users' eLMID sign-ins: one row a user of the domain (PV.ElmidUser), as the Spotifarm accounts are kept; the
    /// password is stored as the client gives it (encrypted).
    /// </summary>
    public static class ElmidDalService
    {
        /// <summary>The sign-in stored for the user, with the user's third; null when none is.</summary>
        public static BusinessResult<ElmidUser> LoadElmidUser(Guid userId)
        {
            BusinessResult<ElmidUser> result = new BusinessResult<ElmidUser>();
            // The session receives result, and result.IsSuccess below decides whether Complete is
            // called before the session is disposed.
            using (DataAccessSession<SqlDataExceptionHandler<ElmidUser>> session = new DataAccessSession<SqlDataExceptionHandler<ElmidUser>>(result))
            {
                // The left join keeps the sign-in even when the user has no third in this domain,
                // so Login and Password are still returned in that case.
                string query =
                    "SELECT EU.UserId, EU.Login, EU.Password, T.Id AS ThirdId\r\n" +
                    "FROM PV.ElmidUser EU\r\n" +
                    "LEFT OUTER JOIN PV.Third T ON T.UserId = EU.UserId AND T.DomainId = EU.DomainId\r\n" +
                    "WHERE EU.UserId = @UserId AND EU.DomainId = @DomainId;";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@UserId", userId);
                    // The row is matched on both user and current domain, so a row for the same
                    // user id in another domain is not seen.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // At most one row is read; with none, result.Value is never assigned and
                        // the caller gets a successful result without a value.
                        if (reader.Read())
                        {
                            result.Value = new ElmidUser
                            {
                                UserId = reader.GetGuidValue("UserId"),
                                ThirdId = reader.GetGuidValue("ThirdId"),
                                Login = reader.GetStringValue("Login"),
                                Password = reader.GetStringValue("Password")
                            };
                        }
                    }
                }

                // When an error was recorded in result, Complete is skipped and the session is
                // disposed without it.
                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>Stores the sign-in for the user who calls (it replaces the one stored).</summary>
        public static BusinessResult SaveElmidUser(ElmidUser elmidUser)
        {
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<ElmidUser>> session = new DataAccessSession<SqlDataExceptionHandler<ElmidUser>>(result))
            {
                // MERGE with HOLDLOCK keeps the key range locked between the match test and the
                // write, so two saves for the same user and domain cannot both take the insert
                // branch; the second one updates instead.
                string query =
                    "MERGE INTO PV.ElmidUser WITH (HOLDLOCK) AS Dst\r\n" +
                    "USING (VALUES (@UserId, @DomainId, @Login, @Password)) AS Src (UserId, DomainId, Login, Password)\r\n" +
                    "ON (Dst.DomainId = Src.DomainId AND Dst.UserId = Src.UserId)\r\n" +
                    "WHEN NOT MATCHED THEN\r\n" +
                    "    INSERT (UserId, DomainId, Login, Password) VALUES (UserId, DomainId, Login, Password)\r\n" +
                    "WHEN MATCHED THEN\r\n" +
                    "    UPDATE SET Login = Src.Login, Password = Src.Password;";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The user id comes from ServiceContext.Current, not from elmidUser, whose
                    // UserId and ThirdId are not read; new Guid throws a FormatException if that
                    // id is not a valid GUID string.
                    command.SetParam("@UserId", new Guid(ServiceContext.Current.UserId));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Login", elmidUser.Login);
                    command.SetParam("@Password", elmidUser.Password);
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }
    }
}
