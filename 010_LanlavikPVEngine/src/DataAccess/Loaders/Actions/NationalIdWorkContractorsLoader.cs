/*
 * Loads the national identification of third parties linked to actions through ActionSupport_Third
 * in the current domain. The rows can be narrowed to one action, to one support, or to both.
 * BuildQuery appends a filter clause only for an id that is set, and Execute adds the matching
 * parameter only under the same condition, so each placeholder in the text gets a parameter. The
 * rows go unchanged into a DataTable, and SQL errors are recorded in the BusinessResult and
 * rethrown.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess.Loaders.Actions
{
    internal sealed class NationalIdWorkContractorsLoader
    {
        private BusinessResult _br;
        private ConnectBase _cnx;
        private Guid _actionId;
        private Guid _supportId;

        internal const string ActionIdColumnName = "ACTION_ID";
        internal const string NationalIdColumnName = "SIRET";

        public NationalIdWorkContractorsLoader(BusinessResult br, ConnectBase connect, Guid actionId, Guid supportId)
        {
            _br = br;
            _cnx = connect;
            _actionId = actionId;
            _supportId = supportId;
        }

        internal string BuildQuery()
        {
            var sb = new StringBuilder();
            // IsNull replaces a missing identification with an empty string, so the SIRET column
            // never holds DBNull.
            sb.AppendLine(@"
SELECT
    IsNull(T.NationalIdentification, '') AS SIRET,
    AST.ActionId AS ACTION_ID
FROM PV.Third T
    INNER JOIN PV.ActionSupport_Third AST ON T.Id = AST.ThirdId AND T.DomainId = AST.DomainId
WHERE T.DomainId = @DomainId");

            // When both ids are empty, no filter is appended and the query returns every
            // third-party link in the domain.
            if (!GuidHelper.IsNullOrEmpty(_actionId))
            {
                sb.AppendLine(@" AND AST.ActionId = @ActionId");
            }
            if (!GuidHelper.IsNullOrEmpty(_supportId))
            {
                sb.AppendLine(@" AND AST.SupportId = @SupportId");
            }
            sb.Append(@";");

            return sb.ToString();
        }

        internal DataTable Execute()
        {
            string query = BuildQuery();
            SqlCommand command = _cnx.CreateSqlCommand(query);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // These conditions must stay in step with the ones in BuildQuery, so that a parameter
            // is added exactly when its placeholder appears in the text.
            if (_actionId != Guid.Empty)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", _actionId));
            }

            if (_supportId != Guid.Empty)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", _supportId));
            }

            try
            {
                var reader = command.ExecuteReader(CommandBehavior.Default);
                // Load takes its columns from the reader schema, so the table gets SIRET and
                // ACTION_ID in query order; this table uses the current culture instead of the
                // invariant one.
                var nationalIdTable = new DataTable() { Locale = CultureInfo.CurrentCulture };
                nationalIdTable.Load(reader);
                reader.Close();
                return nationalIdTable;
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandler<object>().Analyze(e, _br);
                throw;
            }
        }
    }
}
