/*
 * Reports, through trace output, which tables changed and how since a database version captured
 * earlier. PrepareLog stores the current version in _ctBeforeAction. Log later passes that version
 * to a stored procedure and traces one line per returned table and operation with its count, so
 * PrepareLog has to be called first.
 */
using System.Globalization;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot
{
    /// <summary>
    /// Logger de changement de version du DataManipulatorManager.
    /// </summary>
    public sealed class DataManipulatorManagerCTLogger
    {
        /// <summary>
        /// Stays -1 until PrepareLog runs, and Log sends whatever value it holds.
        /// </summary>
        private long _ctBeforeAction = -1;

        /// <summary>
        /// Résultat métier.
        /// </summary>
        public Data.BusinessResult BR { get; set; }

        /// <summary>
        /// Prépare le logging.
        /// </summary>
        public void PrepareLog()
        {
            // Captured before any manipulation so that the changes made by the run are newer than
            // this version.
            _ctBeforeAction = DatabaseDalService.GetCurrentVersion(null, BR);
        }

        /// <summary>
        /// Journalise les opérations.
        /// </summary>
        public void Log()
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(BR))
            {
                const string procName = "PV_System.ListChangeTrackingOperations";

                using (var command = session.CreateSqlCommand(procName))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.Parameters.Add(SqlQueryService.CreateLongParameter("@CurrentVersion", _ctBeforeAction));

                    using (var results = command.ExecuteReader())
                    {
                        // Each row gives a table, an operation and a count; for example, a row of
                        // Plot, Insert, 3 becomes the line "ChangeTracking : Plot - Insert - 3".
                        while (results.Read())
                        {
                            var tableName = results.GetStringValue("TableName");
                            var operation = results.GetStringValue("Operation");
                            var nb = results.GetValue<int>("Nb");

                            Diagnostics.Trace.WriteLine(string.Format(CultureInfo.CurrentCulture,
                                "ChangeTracking : {0} - {1} - {2}", tableName, operation, nb));
                        }
                    }
                }

                // The session is completed only while BR is still successful, so a run that failed
                // earlier ends without Complete.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
