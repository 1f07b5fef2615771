using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System.Data;

namespace Lanlavik.PV.Core.Action.Source
{
    /// <summary>
    /// Chargement d'<see cref="ActionSource"/>.
    /// </summary>
    public sealed class ActionSourceLoader
    {
        private BusinessResult? _br;

        private const string Query = @"SELECT ASo.ActionId AS ActionId, ASo.SourceId AS SourceId, ASo.DomainId AS DomainId
FROM @ActionIds AIds
INNER JOIN PV.ActionSource ASo ON AIds.Id = ASo.ActionId AND ASo.DomainId = @DomainId;";

        #region Public data
        public ConnectBase? Connect { get; set; }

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

        /// <summary>
        /// Cleared at each read, so a second Execute replaces rather than appends the previous
        /// results.
        /// </summary>
        public List<ActionSource> ActionSources { get; private set; } = new();

        public IEnumerable<Guid>? ActionIds { get; set; }
        #endregion Public data

        public void Execute()
        {
            // Only rows of the current domain are read, whatever action ids are passed.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(Query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The ids are passed as a table parameter and joined, so an id with no stored
                    // source yields no row.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", ActionIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Clearing inside the reader block means the earlier list is only dropped
                        // once the query has run.
                        ActionSources.Clear();
                        while (reader.Read())
                        {
                            var p = new ActionSource();
                            p.ActionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId");
                            p.SourceId = SqlQueryService.GetSmallIntFromDataReader(reader, "SourceId");

                            ActionSources.Add(p);
                        }
                    }
                }
                // The session is only completed when no error was recorded.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
    /// <summary>
    /// Builds the table passed as the PV.ActionSourceTableType parameter; column names and types
    /// must match that type.
    /// </summary>
    public static class ActionSourceTable
    {
        /// <summary>
        /// Création d'une <see cref="DataTable"/> correspondant à une collection de validation des <see cref="ActionSource"/>. Celle-ci sert de source de données aux procédures stockées.
        /// </summary>
        /// <returns>Un nouvelle <see cref="DataTable"/> dont les colonnes representent les colonnes pour la validation des <see cref="ActionSource"/>.</returns>
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                // The invariant locale keeps value handling independent of the server culture.
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("ActionId", typeof(Guid));
                tbl.Columns.Add("SourceId", typeof(short));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                // The table is disposed when a column cannot be added, so no half-built table
                // leaks.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Insertion du contenu de <paramref name="actionSources"/> dans la <see cref="DataTable"/> <paramref name="tbl"/>.
        /// </summary>
        /// <param name="tbl"><see cref="DataTable"/> à compléter contenant les <see cref="ActionSource"/>.</param>
        /// <param name="actionSources">Liste des <see cref="ActionSource"/> à utiliser pour renseigner <paramref name="tbl"/>.</param>
        /// <param name="domainId">Domaine Id de l'entité connectée <see cref="DataConnect"/>.</param>
        public static void Populate(DataTable tbl, IEnumerable<ActionSource> actionSources, int domainId)
        {
            foreach (var source in actionSources)
            {
                DataRow row = tbl.NewRow();
                row["DomainId"] = domainId;
                row["ActionId"] = source.ActionId;
                row["SourceId"] = source.SourceId;

                tbl.Rows.Add(row);
            }
        }
    }
}
