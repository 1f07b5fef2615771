using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Representation
{
	/// <summary>
	/// Represents a extractor on database
	/// </summary>
	public class DbExtractor : Extractor
	{
		/// <summary>
		/// These are set to null on disposal, so the extractor cannot be used after Dispose.
		/// </summary>
		private DataAccessSession<SqlDataExceptionHandler<object>> _session;
		private DataAccessCommand _cmd;
		private readonly BusinessResult _br;
		private readonly int _mapObjectIdsParamIndex;

		/// <summary>
		/// Gets the list of runtime parameters
		/// </summary>
		public List<RuntimeSqlParameter> RuntimeParameters { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DbExtractor"/> class
		/// </summary>
		/// <param name="connect">The Sql connection</param>
		/// <param name="br">Execution control</param>
		/// <param name="query">The Sql query</param>
		/// <param name="queryParameters">The parameters for Sql query</param>
		/// <param name="defaultAspectId">The default aspect id</param>
		public DbExtractor(Lanlavik.Progiciel.Data.Connect connect, BusinessResult br, string query, IList<SqlParameter> queryParameters, Guid defaultAspectId) : base(defaultAspectId)
		{
			_br = br;
			// The session and command live for the whole extractor, so Extract can be called many
			// times on one command.
			_session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br);
			RuntimeParameters = new();
			_cmd = _session.CreateSqlCommand(query);
			foreach (SqlParameter param in queryParameters)
			{
				_cmd.Parameters.Add(param);
			}
			// The query parameters must include "@MapObjectIds". Extract replaces the parameter at
			// this index on each call, and the index stays valid because runtime parameters are
			// only ever appended after it.
			_mapObjectIdsParamIndex = _cmd.Parameters.IndexOf("@MapObjectIds");
		}

		/// <summary>
		/// Dispose the extractor
		/// </summary>
		/// <param name="disposing"><see langword="true"/> perform object disposing, <see langword="false"/> otherwise</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The session is completed only when the business result reports success;
				// otherwise it is disposed without completing.
				if (_br.IsSuccess)
				{
					_session.Complete();
				}
				// The command is disposed before the session that created it.
				_cmd.Dispose();
				_session.Dispose();
			}
			// The fields are cleared on both paths; the finalizer path releases nothing else.
			_cmd = null;
			_session = null;
		}

		/// <summary>
		/// Perform extraction
		/// </summary>
		/// <param name="mapObjectIds">List of mapobjectIds</param>
		/// <returns>A list of couples made up of mapObjectId and associated aspectId</returns>
		public sealed override List<KeyValuePair<Guid, Guid>> Extract(IList<Guid> mapObjectIds)
		{
			// Each row yields one pair. Order and duplicates follow whatever the query returns.
			List<KeyValuePair<Guid, Guid>> ret = new();

			// Pass MapObjectIds into their dedicated parameter
			((IList)_cmd.Parameters)[_mapObjectIdsParamIndex] = SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds);
			// And add runtime parameters at the end
			int firstRuntimeParamIndex = _cmd.Parameters.Count;
			// Runtime parameters are built per call from the same ids. Their position is recorded
			// first so that exactly these can be removed afterwards.
			foreach (var param in from runtimeParameter in RuntimeParameters from param in runtimeParameter.GetParameters(mapObjectIds) select param)
			{
				_cmd.Parameters.Add(param);
			}
			// The reader is closed before the parameter cleanup, so the command can be reused on
			// the next call.
			using (var dar = _cmd.ExecuteReader())
			{
				while (dar.Read())
				{
					// Column 0 must be a non-null map object id; column 1 is the aspect id.
					Guid mapObjectId = dar.GetGuid(0);
					// A NULL aspect falls back to DefaultAspectId, so every returned pair has an
					// aspect id.
					Guid aspectId = dar.IsDBNull(1) ? DefaultAspectId : dar.GetGuid(1);
					ret.Add(new KeyValuePair<Guid, Guid>(mapObjectId, aspectId));
				}
			}
			// Now remove all dynamic parameters we added
			for (int i = _cmd.Parameters.Count - 1; i >= firstRuntimeParamIndex; i--)
			{
				((IList)_cmd.Parameters).RemoveAt(i);
			}
			// Removing from the end leaves only the base parameters and the id parameter, ready
			// for the next call.
			return ret;
		}
	}
}
