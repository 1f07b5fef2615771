using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Provides database access for converting integer and GUID identifiers
    /// into 64-bit integer IDs using the PV.GenerateId database function.
    /// </summary>
    public class IdGeneratorDal
    {
        /// <summary>
        /// Gets the business result accumulating data-access warnings and errors.
        /// </summary>
        public BusinessResult BR { get; } = new BusinessResult();

        /// <summary>
        /// Gets or sets the database connection used for data access.
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Converts the specified identifiers into a 64-bit integer ID by calling
        /// the PV.GenerateId database function.
        /// </summary>
        /// <param name="guidId1">The first GUID identifier to convert.</param>
        /// <param name="guidId2">An optional second GUID identifier.</param>
        /// <param name="intId">An optional integer identifier.</param>
        /// <returns>The generated 64-bit integer identifier, or 0 if no value was read.</returns>
        public long Convert(Guid guidId1, Guid? guidId2 = null, int? intId = null)
        {
            // Stays 0 only if the scalar call fails before assignment and the session's handler
            // swallows the error.
            long id = 0;

            // The session records data-access failures in BR instead of throwing, which is why
            // success is checked afterwards.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            {
                using (var command = dataAccessSession.CreateSqlCommand("SELECT PV.GenerateId(@guidId1, @guidId2, @intId);"))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@guidId1", guidId1));
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@guidId2", guidId2));
                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@intId", intId));
                    // The cast assumes the function returns a non-null bigint; a null or other
                    // type throws InvalidCastException or NullReferenceException here.
                    id = (long)command.ExecuteScalar().CommandResult;
                }

                if (BR.IsSuccess)
                {
                    // Without Complete the session does not commit, so work done under a failed
                    // call is discarded.
                    dataAccessSession.Complete();
                }
            }

            return id;
        }
    }
}
