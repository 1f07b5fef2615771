/*
 * Inserts secondary objects into one of two tables, chosen by the right link level given at
 * construction, through one data access session. The constructor prepares a single insert command
 * that every Execute call reuses after rebinding its parameters. The map-object overload lazily
 * builds a map object adder with the same connection and business result, inserts the map object,
 * then the secondary object. Dispose completes the session only when the business result reports
 * success.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Secondary
{
    public class SecondaryObjectAdder : IDisposable
    {
        private MapObjectAdder _mapObjectAdder;
        private DataAccessSession<SqlDataExceptionHandlerSecondaryObject> _session;
        private DataAccessCommand _insert;
        /// <summary>
        /// FarmGroup or Domain selects the target table and whether the sync context and
        /// FarmGroupId are bound; any other level throws NotSupportedException.
        /// </summary>
        private RightLinkLevel _level;

        public Connect Connect => _session.Connection as Connect;
        public BusinessResult Br { get; private set; }

        public SecondaryObjectAdder(Connect connect, BusinessResult br, RightLinkLevel level)
        {
            Br = br;
            _level = level;
            _session = new DataAccessSession<SqlDataExceptionHandlerSecondaryObject>(connect, br);

            switch (_level)
            {
                case RightLinkLevel.FarmGroup:
                    _insert = _session.CreateSqlCommand(@"
INSERT INTO PV.SecondaryObject (Id, DomainId, MapObjectId, FarmGroupId, Name, Comment) 
VALUES (@Id, @DomainId, @MapObjectId, @FarmGroupId, @Name, @Comment)
");
                    // Only the FarmGroup command gets a sync context, so Execute adds the matching
                    // context parameter only for that level.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.FarmGroupSecondaryObject, _insert);
                    break;

                case RightLinkLevel.Domain:
                    _insert = _session.CreateSqlCommand(@"
INSERT INTO PV.SecondaryObjectDomain (Id, DomainId, MapObjectId, Name, Comment) 
VALUES (@Id, @DomainId, @MapObjectId, @Name, @Comment)
");
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        ~SecondaryObjectAdder()
        {
            Dispose(false);
        }

        /// <summary>
        /// From the finalizer (disposing false) the fields are only cleared, so nothing is
        /// completed or disposed there.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_session != null)
            {
                // Complete must run before the session is disposed below, and is skipped when Br
                // holds a failure.
                if (disposing && Br.IsSuccess)
                {
                    _session.Complete();
                }

                if (disposing)
                {
                    _mapObjectAdder?.Dispose();
                    _insert.Dispose();
                    _session.Dispose();
                }

                _mapObjectAdder = null;
                _insert = null;
                _session = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Execute(SecondaryObject secObject)
        {
            // Cleared because the one command is reused across calls; without this, parameters
            // from the previous object would accumulate.
            _insert.Parameters.Clear();
            _insert.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            _insert.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", secObject.Id));
            _insert.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", secObject.MapObjectId));
            _insert.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", secObject.Name, false));
            _insert.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", secObject.Comment, false));

            if (_level == RightLinkLevel.FarmGroup)
            {
                SyncSqlQueryService.AddContextParameter(SyncConcept.FarmGroupSecondaryObject, _insert);
                _insert.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", secObject.FarmGroupId));
            }

            _insert.ExecuteNonQuery();
        }

        public void Execute(SecondaryObjectMapObject secObject)
        {
            // Built on first use and then reused, so runs that only call the other overload never
            // create one.
            if (_mapObjectAdder == null)
            {
                switch (_level)
                {
                    case RightLinkLevel.FarmGroup:
                        _mapObjectAdder = new MapObjectAdder(SyncConcept.FarmGroupMapObject, Connect, Br, MapObjectTables.Corresponding, false);
                        break;

                    case RightLinkLevel.Domain:
                        _mapObjectAdder = new MapObjectAdder(SyncConcept.None, Connect, Br, MapObjectTables.Domain, false);
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            // The map object is inserted before its secondary object; any failure recorded in Br
            // stops the session from being completed on Dispose.
            _mapObjectAdder.Execute(secObject.MapObject.SheetId, secObject.MapObject);
            Execute(secObject.SecondaryObject);
        }
    }
}
