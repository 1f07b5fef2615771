/*
 * Inserts ActionSources into PV.ActionSource with one set-based statement. ActionSourceTable
 * copies the items into a DataTable, tagging each row with the current domain id, and the table is
 * sent as a PV.ActionSourceTableType parameter. Callers set Connect, BR and ActionSources, then
 * call Execute.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Lanlavik.PV.Core.Action.Source
{
    /// <summary>
    /// Ajout d'<see cref="ActionSource"/>.
    /// </summary>
    public sealed class ActionSourceAdder
    {
        private BusinessResult? _br;

        private const string Query = @"INSERT INTO PV.ActionSource (ActionId, SourceId, DomainId)
SELECT ActionId, SourceId, DomainId
FROM @ActionSourcesTable;";

        #region Public data
        public ConnectBase? Connect { get; set; }

        /// <summary>
        /// Created on first read when none was assigned. Assigning a shared result lets this block
        /// report into a caller's result.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                {
                    _br = new BusinessResult();
                }

                return _br;
            }
            set
            {
                _br = value;
            }
        }

        public IEnumerable<ActionSource>? ActionSources { get; set; }
        #endregion Public data

        public void Execute()
        {
            // A null or empty list returns before any session is opened, so BR is left untouched.
            if(ActionSources.IsNullOrEmpty())
            {
                return;
            }
            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, BR))
            {
                using (DataTable tbl = ActionSourceTable.Create())
                {
                    ActionSourceTable.Populate(tbl, ActionSources, SqlQueryService.GetCurrentDomainId());
                    using (var cmd = session.CreateSqlCommand(Query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionSourcesTable", "PV.ActionSourceTableType", tbl));
                        cmd.ExecuteNonQuery();
                    }
                }
                // Complete is called only when BR reports success. An error recorded during the
                // insert therefore leaves the session uncompleted.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
