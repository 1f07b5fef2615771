/*
 * Reads and writes a user's password expiration date and its encoded companion value in the
 * PV.Users table. Each public method first runs a catalog query to check that the ExpirationDate
 * column exists, so every call costs one extra round trip. When the column is absent, each method
 * returns without touching the table. Reads and the update both filter by the current domain id
 * and the user id, and each work session is completed only after its command has run.
 */
using System;
using System.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.PV.Common.UserDirectory
{
    internal class ExpirationDateDalService
    {
        public ExpirationDateDalService()
        {
        }

        /// <summary>
        /// Asks the SQL Server catalog for a column named ExpirationDate on PV.Users; a matching
        /// row returns that name, so a non-null scalar means the column exists.
        /// </summary>
        private static bool IsExpirationDateColumnExist()
        {
            string query =
                "SELECT name FROM sys.syscolumns AS S WHERE id = object_id('PV.Users') AND name = 'ExpirationDate'";
            BusinessResult result = new BusinessResult();
            string returnValue = null;
            // Passes null instead of a connection object, so this check does not use the caller's
            // connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    returnValue = command.ExecuteScalar().CommandResultAsString;
                    return returnValue != null;
                }
            }
        }

        /// <summary>
        /// Returns a result whose Value is null either when the column is missing or when the
        /// scalar read finds no date.
        /// </summary>
        internal BusinessResult<DateTime?> GetExpirationDate(Guid userId, Lanlavik.Progiciel.Data.Connect connect)
        {
            BusinessResult<DateTime?> result = new BusinessResult<DateTime?>();
            // Without the column, Value keeps its default of null and no session is opened.
            if (!IsExpirationDateColumnExist())
                return result;

            string query = @"
SELECT [ExpirationDate]
FROM [PV].[Users]
WHERE DomainId = @DomainId AND Id = @UserId";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    DateTime? dateTimeResult = command.ExecuteScalar().CommandResultAsDateTime;
                    result.Value = dateTimeResult;
                }

                // Completes the session only after the read has filled result.Value.
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Without the column, Value is set to an empty string rather than null, unlike
        /// GetExpirationDate.
        /// </summary>
        internal BusinessResult<string> GetExpirationDateHash(Guid userId, Lanlavik.Progiciel.Data.Connect connect)
        {
            BusinessResult<string> result = new BusinessResult<string>();
            if (!IsExpirationDateColumnExist())
            {
                result.Value = String.Empty; 
                return result;
            }

            string query = @"
SELECT [EncodedExpirationDate]
FROM [PV].[Users]
WHERE DomainId = @DomainId AND Id = @UserId";
            string value = String.Empty;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                    value = command.ExecuteScalar().CommandResultAsString;
                    result.Value = value;
                    // Returns from inside both using blocks, so both are disposed without Complete
                    // being called.
                    return result;
                }
            }
        }

        /// <summary>
        /// Writes both columns in one UPDATE so the date and its encoded value change together.
        /// </summary>
        internal BusinessResult SavePasswordExpirationDateAndHash(UserPasswordExpirationInfo info, Lanlavik.Progiciel.Data.Connect connect)
        {
            // Without the column, a fresh empty BusinessResult is returned and nothing is written.
            if (!IsExpirationDateColumnExist())
                return new BusinessResult();

            string query = @"
UPDATE [PV].[Users]
   SET [ExpirationDate] = @ExpirationDate
      ,[EncodedExpirationDate] = @EncodedExpirationDate
WHERE DomainId = @DomainId AND Id = @UserId";

            BusinessResult result = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@ExpirationDate", info.PasswordExpirationDate));
                    // The final false argument is passed through unchanged to the string-parameter
                    // helper.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@EncodedExpirationDate", info.ExpirationDateControl, false));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", info.UserId));
                    command.ExecuteNonQuery();
                }
                // A failure captured in result leaves the session uncompleted when it is disposed.
                if (result.IsSuccess) 
                   session.Complete();
            }

            return result;
        }
    }
}
