/*
 * Deletes every PV.ActionSource row belonging to the given ActionIds within the current domain.
 * The ids go in as a table parameter that is joined to the table. Callers set Connect, BR and
 * ActionIds, then call Execute.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Action.Source
{
    /// <summary>
    /// Bloc <em>Suppression</em> des <see cref="ActionSource"/>.
    /// </summary>
    public sealed class ActionSourceDeleter
    {
        private BusinessResult? _br;

        /// <summary>
        /// The DomainId condition in the join leaves rows from other domains alone, even when they
        /// share an ActionId.
        /// </summary>
        private const string Query = @"DELETE ASo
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

        public IEnumerable<Guid>? ActionIds { get; set; }

        #endregion

        /// <summary>
        /// Suppression des <see cref="ActionSource"/> .
        /// </summary>
        public void Execute()
        {
            // Unlike the adder, there is no early return for empty ids: the session is opened and
            // the statement always runs.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, BR))
            {
                using (var cmd = session.CreateSqlCommand(Query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", ActionIds));

                    cmd.ExecuteNonQuery();
                }
                // Complete is called only on success, matching the adder.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
