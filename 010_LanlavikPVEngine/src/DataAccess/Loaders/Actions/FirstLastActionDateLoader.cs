/*
 * Reads the earliest and latest starting dates of closed actions linked, through their supports,
 * to one plot in the current domain. It returns them as a one-row DataTable, or as an empty table
 * when no such action exists. The constructor stores the connection and the plot id. Execute
 * builds the parameterized command, reads the single aggregate row, copies it into the table built
 * by CreateDataTable, and closes the connection on both success and exception.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Engine.DataAccess.Loaders.Actions
{
    /// <summary>
    /// Classe de chargement des informations de la première et la dernière intervention pour un parcelle
    /// </summary>
    internal sealed class FirstLastActionDateLoader
    {
        private ConnectBase _cnx;
        private Guid _plotId;
        /// <summary>
        /// MIN and MAX with no GROUP BY always return exactly one row, whose values are NULL when
        /// nothing matches, so Execute tests for NULL rather than relying on Read returning false.
        /// </summary>
        private const string Query = @"
SELECT Min(A.StartingDate) AS FirstActionDate, Max(A.StartingDate) AS LastActionDate
FROM PV.Action A
INNER  JOIN PV.ActionSupport ASU ON (ASU.ActionId = A.Id AND ASU.DomainId = A.DomainId)
INNER JOIN PV.Plot P ON (P.SupportId = ASU.SupportId AND P.DomainId = ASU.DomainId)
WHERE P.Id = @PlotId
AND P.DomainId = @DomainId
AND A.ActionStatusId = @ActionStatusId;";


        /// <summary>
        /// Constructeur de classe
        /// </summary>
        /// <param name="br">objet business result</param>
        /// <param name="connect">objet de connexion</param>
        /// <param name="plotId">l'identifiant de la parcelle</param>
        public FirstLastActionDateLoader(BusinessResult br, ConnectBase connect, Guid plotId)
        {
            _cnx = connect;
            _plotId = plotId;
        }

        /// <summary>
        /// Execution de la requête
        /// </summary>
        internal DataTable Execute()
        {
            var dbCommand = _cnx.CreateSqlCommand(Query);
            dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", _plotId));
            // Only actions whose status is Closed count toward the two dates.
            dbCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActionStatus.Closed));

            try
            {
                var reader = dbCommand.ExecuteReader();
                var firstLastActionDateTable = CreateDataTable();
                // Both aggregates come from the same set of rows, so they are NULL together; in
                // that case the table is returned with no row rather than a row of DBNull.
                if (reader.Read() && !reader.IsDBNull(reader.GetOrdinal("FirstActionDate"))
                                    && !reader.IsDBNull(reader.GetOrdinal("LastActionDate")))
                {
                    DateTime firstActionDate = reader.GetDateTime("FirstActionDate");
                    DateTime lastActionDate = reader.GetDateTime("LastActionDate");
                    DataRow row = firstLastActionDateTable.NewRow();
                    // These column names are the keys consumers read from the returned table, and
                    // they must match those declared in CreateDataTable.
                    row["PINTERV_DATE_PREMIERE_INTERV"] = firstActionDate;
                    row["PINTERV_DATE_DERNIERE_INTERV"] = lastActionDate;
                    firstLastActionDateTable.Rows.Add(row);
                }
                reader.Close();

                return firstLastActionDateTable;
            }
            finally
            {
                // Runs whether the read succeeds or throws, so callers find the ConnectBase closed
                // after Execute.
                _cnx.Close();
            }
        }

        private static DataTable CreateDataTable()
        {
            // Uses the invariant culture and two DateTime columns; Execute adds at most one row to
            // it.
            var result = new DataTable()
            {
                Locale = CultureInfo.InvariantCulture,
                Columns =
                {
                    {"PINTERV_DATE_PREMIERE_INTERV", typeof (DateTime)},
                    {"PINTERV_DATE_DERNIERE_INTERV", typeof (DateTime)},
                }
 
            };

            return result;
        }
    }
}
