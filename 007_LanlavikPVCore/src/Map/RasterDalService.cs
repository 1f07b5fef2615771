using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Initialization;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Transactions;

namespace Lanlavik.PV.Core.Map
{
	/// <summary>
	/// Holds no state: each method builds its SQL text at call time, because the geo database name
	/// is only known from the open connection.
	/// </summary>
	public static class RasterDalService
	{
		///<summary>
		///Ajout d'une liste de tuiles raster. Si une tuile existe déjà alors mettre à jout.
		///</summary>
		public static void AddRasterTiles(UploadRasterTileParameters parameters, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(parameters, "parameters");
			// Assigned before anything else so the out parameter is set even when the geo database
			// is missing and nothing is written.
			businessResult = new BusinessResult();

			using (Connect connect = new Connect())
			{
				connect.Open();

				var dataBaseName = connect.CurrentConnection.Database;
				// An empty format makes GetDbGeoName return the bare name, which ExistBase needs;
				// the square brackets for the SQL text are added only once the database is known
				// to exist.
				dataBaseName = GetDbGeoName(dataBaseName, string.Empty);
				// Built from the connection's DataSource so the existence check runs against the
				// same server the tiles will be written to.
				SqlHelper sqlHelperTmp = new SqlHelper(connect.CurrentConnection.DataSource);
				bool result = sqlHelperTmp.ExistBase(dataBaseName);

				// When the geo database does not exist, the stream is never read and
				// businessResult stays empty, so the caller sees success with no tile stored.
				if (result)
				{
					dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
					// A Required scope joins any ambient transaction, so every insert here and
					// every update made by UpdateRasterTiles commit or roll back together.
					using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
					{
						// The test matches on QuadKey, MapObjectId, SheetId and DomainId and
						// always returns a single int, 1 or 0, which is why the ExecuteScalar
						// result below can be cast straight to int.
						string sqlClauseTest = "IF EXISTS (SELECT " + dataBaseName + ".PV.RasterTile.QuadKey\r\n" +
											   "\t\t\t                                        FROM " + dataBaseName + ".PV.RasterTile\r\n" +
                                               "                                                    \r\n" +
											   "\t\t\t                                        WHERE " + dataBaseName + ".PV.RasterTile.QuadKey = @QuadKey\r\n" +
											   "\t\t\t                                        AND " + dataBaseName + ".PV.RasterTile.MapObjectId = @MapObjectId\r\n" +
                                               "                                                    AND " + dataBaseName + ".PV.RasterTile.SheetId = @SheetId\r\n" +
											   "\t\t\t                                        AND " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId\r\n" +
											   "\t\t\t                                                    )\r\n" +
											   "\t\t\t                                            SELECT 1\r\n" +
                                               "                                                    ELSE\r\n" +
                                               "                                                        SELECT 0;";

						// SheetId is stored with each inserted row so that Count and the batched
						// per-sheet delete can find these tiles later.
						string sqlInsert = " INSERT INTO " + dataBaseName + ".PV.RasterTile\r\n" +
												"                                               (QuadKey, DomainId, MapObjectId, SheetId, Rgb, Alpha)\r\n" +
												"                                           VALUES\r\n" +
												"                                               (@QuadKey, @DomainId, @MapObjectId, @SheetId, @Rgb, @Alpha) ; ";

						// Tiles are decoded lazily from parameters.Stream; null entries are
						// skipped without any violation being recorded.
						foreach (Tile tile in RasterTileSerializer.Deserialize(parameters.Stream))
						{
							if (tile != null)
							{
								try
								{
                                    bool resultat;
                                    using (SqlCommand commandExist = connect.CreateSqlCommand(sqlClauseTest))
                                    {
										commandExist.Parameters.Clear();
                                        commandExist.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        commandExist.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", parameters.MapObjectId));
                                        commandExist.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", parameters.SheetId));
                                        commandExist.Parameters.Add(SqlQueryService.CreateStringParameter("@QuadKey", tile.Index.QuadKey, false));

                                        if ((int)commandExist.ExecuteScalar() == 1)
                                            resultat = true;
                                        else
                                            resultat = false;
                                    }

									// An existing tile is merged rather than replaced; the later
									// update matches only on QuadKey, MapObjectId and DomainId,
									// not on SheetId.
									if (resultat)
									{
										//si il y a une tuile deja existante en base. mettre à jour
										UpdateRasterTile(parameters.MapObjectId, tile, (t1, t2) =>
										{
											// UpdateRasterTiles calls this with the stored tile
											// first and the incoming tile second, so t1 is what is
											// in the database and t2 is the uploaded tile.
											return Tile.Merge(t1, t2, parameters.Profil);
										}, connect, businessResult);
									}
									else
									{
										// Sinon insert.
										using (SqlCommand command = connect.CreateSqlCommand(sqlInsert))
										{
											command.Parameters.Clear();
											command.Parameters.Add(SqlQueryService.CreateStringParameter("@QuadKey", tile.Index.QuadKey, false));
											command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", parameters.MapObjectId));
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", parameters.SheetId));
											command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@Rgb", tile.Rgb));
											command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@Alpha", tile.Alpha));
											command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
											command.ExecuteNonQuery();
										}
									}
								}
								catch (SqlException se)
								{
									// The failing tile is passed so any violation is attached to
									// that tile; break then stops reading the stream, leaving the
									// remaining tiles unprocessed.
									SqlDataExceptionHandlerTile sqlExceptionHandler = new SqlDataExceptionHandlerTile();
									sqlExceptionHandler.Analyze(se, tile, businessResult);
									break;
								}
							}
						}

						// Closed after the loop, including after a break; an exception other than
						// SqlException leaves this line unreached.
						parameters.Stream.Close();

						// Any violation, from this loop or from an update, leaves the scope
						// uncompleted, so disposing it rolls back every insert and update made in
						// this call.
						if (!businessResult.HasViolations())
							transactionScope.Complete();
					}
				}
			}
		}

		/// <summary>
		/// Supprime des tuiles raster.
		/// </summary>		
		public static void DeleteRasterTiles(UploadRasterTileParameters parameters, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(parameters, "parameters");
			businessResult = new BusinessResult();

			// Declared outside the using block but only filled and used inside the transaction.
			string sqlClauseExist = string.Empty;
			using (Connect connect = new Connect())
			{
				connect.Open();

				var dataBaseName = connect.CurrentConnection.Database;
                dataBaseName = GetDbGeoName(dataBaseName, string.Empty);
                SqlHelper sqlHelperTmp = new SqlHelper(connect.CurrentConnection.DataSource);
                bool result = sqlHelperTmp.ExistBase(dataBaseName);

                if (result)
                {
					dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
                    using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                    {

                        // Unlike the upload test, this one ignores SheetId, so a tile with the
                        // same QuadKey and MapObjectId in the domain is removed whatever sheet it
                        // was stored for.
                        sqlClauseExist = "IF EXISTS (SELECT " + dataBaseName + ".PV.RasterTile.QuadKey\r\n" +
                                             "\t\t\t                                        FROM " + dataBaseName + ".PV.RasterTile\r\n" +
                                             "                                                    \r\n" +
                                             "\t\t\t                                        WHERE " + dataBaseName + ".PV.RasterTile.QuadKey = @QuadKey\r\n" +
                                             "\t\t\t                                        AND " + dataBaseName + ".PV.RasterTile.MapObjectId = @MapObjectId\r\n" +
                                             "\t\t\t                                        AND " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId\r\n" +
                                             "\t\t\t                                                    )\r\n" +
                                             "\t\t\t                                            SELECT 1\r\n" +
                                             "                                                    ELSE\r\n" +
                                             "                                                        SELECT 0;";

                        // The stream holds the same tile format as an upload; only each tile's
                        // QuadKey is used, and its pixel data is ignored.
                        foreach (Tile tile in RasterTileSerializer.Deserialize(parameters.Stream))
                        {
                            if (tile != null)
                            {
                                try
                                {
                                    bool resultat;
                                    using (SqlCommand commandExist = connect.CreateSqlCommand(sqlClauseExist))
                                    {
                                        commandExist.Parameters.Clear();
                                        commandExist.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        commandExist.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", parameters.MapObjectId));
                                        commandExist.Parameters.Add(SqlQueryService.CreateStringParameter("@QuadKey", tile.Index.QuadKey, false));

                                        if ((int)commandExist.ExecuteScalar() == 1)
                                            resultat = true;
                                        else
                                            resultat = false;
                                    }

                                    // A tile that is not in the database is skipped silently: no
                                    // delete runs and no violation is recorded.
                                    if (resultat)
                                    {
                                        // The DELETE uses the same three keys as the existence
                                        // test, so it removes exactly the row that test found.
                                        string sqlClauseDelete = "DELETE FROM " + dataBaseName + ".PV.RasterTile\r\n" +
                                                                 "\t\t\t                                        WHERE " + dataBaseName + ".PV.RasterTile.QuadKey = @QuadKey\r\n" +
                                                                 "\t\t\t                                        AND " + dataBaseName + ".PV.RasterTile.MapObjectId = @MapObjectId\r\n" +
                                                                 "\t\t\t                                        AND " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId ;";

                                        using (SqlCommand commandDelete = connect.CreateSqlCommand(sqlClauseDelete))
                                        {
                                            commandDelete.Parameters.Clear();
                                            commandDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            commandDelete.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", parameters.MapObjectId));
                                            commandDelete.Parameters.Add(SqlQueryService.CreateStringParameter("@QuadKey", tile.Index.QuadKey, false));
                                            commandDelete.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch (SqlException se)
                                {
                                    SqlDataExceptionHandlerTile sqlExceptionHandler = new SqlDataExceptionHandlerTile();
                                    sqlExceptionHandler.Analyze(se, tile, businessResult);
                                    break;
                                }
                            }
                        }

                        parameters.Stream.Close();

                        // With a violation the scope is disposed without Complete, which rolls
                        // back the deletes already made in this call.
                        if (!businessResult.HasViolations())
                            transactionScope.Complete();
                    }
                }
			}
		}

		/// <summary>
		/// Update de la tuile.
		/// </summary>
		public static void UpdateRasterTile(Guid mapObjectId, Tile tile, Func<Tile, Tile, Tile> mergeAction, ConnectBase connect, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(mapObjectId, "mapObjectId");
			ParameterHelper.CheckNullParameter(tile, "tile");

			// A BusinessResult created here is local, because the parameter is passed by value; a
			// caller that passed null cannot read violations recorded by the update.
			if (businessResult == null)
				businessResult = new BusinessResult();

			// The single tile is wrapped in a one-element list so the same read, merge and update
			// path is used for one tile or many.
			UpdateRasterTiles(mapObjectId, new List<Tile> { tile }, mergeAction, connect, businessResult);
		}


		/// <summary>
		/// Update d'une liste de tuiles.
		/// </summary>
		public static void UpdateRasterTiles(Guid mapObjectId, List<Tile> tilesList, Func<Tile, Tile, Tile> mergeAction, ConnectBase connect, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(mapObjectId, "mapObjectId");
			ParameterHelper.CheckNullParameter(tilesList, "tile");

			// As in UpdateRasterTile, a result created here stays local to this call.
			if (businessResult == null)
				businessResult = new BusinessResult();

			string sqlClauseReturn = string.Empty;
			string sqlClauseUpdate = string.Empty;
			// Holds the stored version of the tile being processed; it is reset to null for every
			// tile in the loop.
			Tile currentTile = null;

			// The "[{0}]" format returns the bracketed name in one step; there is no ExistBase
			// check here, so the caller must already be on a server that has the geo database.
			string dbGeoName = GetDbGeoName(connect.CurrentConnection.Database, "[{0}]");
			// Required joins the caller's scope when there is one, for example the one opened in
			// AddRasterTiles; if this scope is disposed without Complete, that shared transaction
			// is aborted as well.
			using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
			{
				// Reads the stored Rgb and Alpha bytes, keyed on QuadKey, MapObjectId and DomainId
				// only.
				sqlClauseReturn = "SELECT " + dbGeoName + ".PV.RasterTile.Alpha as Alpha,\r\n" +
									"                                        " + dbGeoName + ".PV.RasterTile.Rgb as Rgb\r\n" +
									"                                    FROM " + dbGeoName + ".PV.RasterTile \r\n" +
									"\t\t\t                        WHERE " + dbGeoName + ".PV.RasterTile.QuadKey = @QuadKey\r\n" +
									"\t\t\t                        AND " + dbGeoName + ".PV.RasterTile.MapObjectId = @MapObjectId\r\n" +
									"\t\t\t                        AND " + dbGeoName + ".PV.RasterTile.DomainId = @DomainId ;";

				// Writes the merged bytes back using the same three keys as the select, so it
				// targets the row just read.
				sqlClauseUpdate = " UPDATE " + dbGeoName + ".PV.RasterTile\r\n" +
								"\t\t\t\t\t\t\t\t        SET \r\n" +
								"\t\t\t\t\t\t\t\t\t        Rgb = @Rgb,\r\n" +
								"\t\t\t\t\t\t\t\t\t        Alpha = @Alpha\r\n" +
								"                                        WHERE " + dbGeoName + ".PV.RasterTile.DomainId = @DomainId\r\n" +
								"                                        AND " + dbGeoName + ".PV.RasterTile.MapObjectId = @MapObjectId\r\n" +
								"                                        AND " + dbGeoName + ".PV.RasterTile.QuadKey = @QuadKey";



				try
				{
					// One select command is reused for every tile; its parameters are cleared on
					// each pass so the names are not added twice.
					using (SqlCommand commandReturn = connect.CreateSqlCommand(sqlClauseReturn))
					{
						foreach (Tile tile in tilesList)
						{
							// Without this reset, a tile missing from the database would reuse the
							// previous tile's stored data and be merged with it.
							currentTile = null;
							commandReturn.Parameters.Clear();
							commandReturn.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", mapObjectId));
							commandReturn.Parameters.Add(SqlQueryService.CreateStringParameter("@QuadKey", tile.Index.QuadKey, false));
							commandReturn.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

							using (SqlDataReader reader = commandReturn.ExecuteReader())
							{
								// If no row comes back, the tile is left out: no update, no insert
								// and no violation.
								if (reader.Read())
								{
									// The stored tile takes the incoming tile's index, because
									// only the byte arrays are read from the row.
									currentTile = new Tile(tile.Index,
												   SqlQueryService.GetSqlBytesFromDataReader(reader, "Rgb"),
												   SqlQueryService.GetSqlBytesFromDataReader(reader, "Alpha"));
								}
							}

							if (currentTile != null)
							{
								// The merge function decides the final pixels; with AddRasterTiles
								// it is Tile.Merge(stored, incoming, Profil).
								var updatedTile = mergeAction(currentTile, tile);

								using (SqlCommand command = connect.CreateSqlCommand(sqlClauseUpdate))
								{
									command.Parameters.Clear();
									command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", mapObjectId));
									command.Parameters.Add(SqlQueryService.CreateStringParameter("@QuadKey", tile.Index.QuadKey, false));
									command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
									command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@Rgb", updatedTile.Rgb));
									command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@Alpha", updatedTile.Alpha));
									// Zero affected rows means the row selected a moment earlier
									// is gone; a critical NotExistError is recorded against that
									// tile and the loop continues.
									if (command.ExecuteNonQuery() == 0)
									{
										//{0} n'existe plus dans cette session de travail
										businessResult.EntitiesRef[tile].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Critical, "Common.Message.ErrorEntityNotExist");
									}
								}
							}
						}
					}
				}
				catch (SqlException se)
				{
					SqlDataExceptionHandlerMapObject sqlExceptionHandler = new SqlDataExceptionHandlerMapObject();
					sqlExceptionHandler.Analyze(se, businessResult);
					return;
				}

				// Complete is reached only when no SQL error occurred; a recorded NotExistError
				// also prevents it.
				if (!businessResult.HasViolations())
					transactionScope.Complete();
			}
		}

		/// <summary>
		/// Vérifie si les bases de données sont installées.
		/// </summary>
		public static BusinessResult<bool> ExistGeoDataBase(ConnectBase connection)
		{
			// The returned Value is set only by DatabaseExists below, which also receives
			// boolValue so it can record its own errors there.
			BusinessResult<bool> boolValue = new BusinessResult<bool>();
			string dataBaseName;
			// The session is used only to read the current database name and is completed at once;
			// errors during that step go to a separate BusinessResult, not to boolValue.
			using (DataAccessSession<SqlDataExceptionHandlerMapObject> device = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connection, new BusinessResult()))
			{
				dataBaseName = GetDbGeoName(device.Connection.CurrentConnection.Database, string.Empty);
				device.Complete();
			}

			// Checks the derived geo database name, not the connection's own database.
			boolValue.Value = SqlQueryService.DatabaseExists(connection, boolValue, dataBaseName);

			return boolValue;
		}

		/// <summary>
		/// Charge toutes les tuiles raster.
		/// </summary>		
		public static ResponseDataRaster LoadRasterTile(LoadRasterTileParameters parameters)
		{
			ParameterHelper.CheckNullParameter(parameters, "parameters");

			// Starting with an empty MemoryStream means the caller gets an empty stream, not null,
			// when the geo database is missing, no tile is found or a SQL error occurs.
			ResponseDataRaster response = new ResponseDataRaster() { Stream = new MemoryStream() };

			// Makes sure response.Br is set before the SQL error handler writes into it.
			if (response.Br == null)
				response.Br = new BusinessResult();

			using (Connect connect = new Connect())
			{
				connect.Open();

				var dataBaseName = connect.CurrentConnection.Database;
				dataBaseName = GetDbGeoName(dataBaseName, string.Empty);
				SqlHelper sqlHelperTmp = new SqlHelper(connect.CurrentConnection.DataSource);
				bool result = sqlHelperTmp.ExistBase(dataBaseName);

				if (result)
				{
					dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
					// The recursive CTE produces the requested key and each of its parent keys by
					// dropping the last character. For example, "0231" yields "0231", "023", "02"
					// and "0". TOP 1 then returns the longest-key tile found on that chain for the object,
					// which is the fallback to a coarser tile.
					string sqlClause = String.Format(CultureInfo.InvariantCulture, @"
WITH QuadKeys (QuadKey)
AS(
      SELECT @QuadKey
      UNION ALL
      SELECT SUBSTRING(qk.QuadKey, 1, LEN(qk.QuadKey) - 1)
      FROM QuadKeys qk
      WHERE LEN(qk.QuadKey) > 1
)
SELECT TOP 1 {0}.PV.RasterTile.QuadKey, {0}.PV.RasterTile.Rgb, {0}.PV.RasterTile.Alpha
FROM QuadKeys
      LEFT OUTER JOIN {0}.PV.RasterTile ON ({0}.PV.RasterTile.QuadKey = QuadKeys.QuadKey)
WHERE {0}.PV.RasterTile.MapObjectId = @MapObjectId AND {0}.PV.RasterTile.DomainId = @DomainId
ORDER BY LEN(QuadKeys.QuadKey) DESC
", dataBaseName);

					try
					{
						using (SqlCommand command = connect.CreateSqlCommand(sqlClause))
						{
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", parameters.MapObjectId));
							// The WHERE clause filters on RasterTile columns, so keys in the chain
							// with no stored tile drop out and no row is returned when no level
							// has a tile for this object.
							command.Parameters.Add(SqlQueryService.CreateStringParameter("@QuadKey", parameters.QuadKey, false));

							using (SqlDataReader reader = command.ExecuteReader())
							{
								// At most one row comes back because of TOP 1, so a single Read is
								// enough.
								if (reader.Read())
								{
									// The index is built from the row's QuadKey, which can be a
									// shorter parent key than the one requested when the fallback
									// applied.
									var tile = new Tile(new TileIndex(SqlQueryService.GetStringFromDataReader(reader, "QuadKey")),
													   (SqlQueryService.GetSqlBytesFromDataReader(reader, "Rgb")),
														SqlQueryService.GetSqlBytesFromDataReader(reader, "Alpha"));

									// A new MemoryStream over the serialized array starts at
									// position 0, so the caller can read it from the beginning.
									byte[] stream = RasterTileSerializer.Serialize(tile);
									response.Stream = new MemoryStream(stream);
								}
							}
						}
					}
					catch (SqlException se)
					{
						SqlDataExceptionHandlerMapObject sqlExceptionHandler = new SqlDataExceptionHandlerMapObject();
						sqlExceptionHandler.Analyze(se, response.Br);
						// On an SQL error the response is returned with the violation recorded in
						// response.Br.
						return response;
					}
				}
			}
			return response;
		}

		/// <summary>
		/// Supprime les tuiles pour une carte.
		/// </summary>		
		internal static BusinessResult DeleteRasterTiles(Guid sheetId, int nbToDelete, Connect connect)
		{
			// Uses the caller's open connection and does no ExistBase check, so the geo database
			// must already exist.
			var dataBaseName = connect.CurrentConnection.Database;
			dataBaseName = GetDbGeoName(dataBaseName, string.Empty);
			dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
            // TOP (n) bounds how many rows one call removes; for a sheet with 2500 tiles and
            // nbToDelete 1000, three calls remove 1000, 1000 and then 500 rows, and nbToDelete 0
            // removes none.
            string sqlClause = "DELETE TOP ("+ nbToDelete.ToString() + ") FROM " + dataBaseName + ".PV.RasterTile\r\n" +
								"                                WHERE " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId\r\n" +
								"                                AND " + dataBaseName + ".PV.RasterTile.SheetId = @SheetId ";

			// Passed into the session so that the session's SQL error handling writes into the
			// result returned to the caller.
			BusinessResult businessResult = new BusinessResult();
			using (DataAccessSession<SqlDataExceptionHandlerTile> device = new DataAccessSession<SqlDataExceptionHandlerTile>(connect, businessResult))
			{
				using (DataAccessCommand commandDelete = device.CreateSqlCommand(sqlClause))
				{
					commandDelete.ClearParams();
					commandDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					commandDelete.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId));
					commandDelete.ExecuteNonQuery();

					// The session is completed only when the result has no error; otherwise its
					// delete is not committed.
					if (businessResult.IsSuccess)
					{
						device.Complete();
					}
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Retourne le nombre de tuiles trouvées pour une carte.
		/// </summary>				
		internal static BusinessResult<int> Count(Guid sheetId, Connect connect)
		{
			BusinessResult<int> businessResult = new BusinessResult<int>();
			// Stays 0 unless the count query runs and its value is stored below.
			businessResult.Value = 0;

			var dataBaseName = connect.CurrentConnection.Database;
			dataBaseName = GetDbGeoName(dataBaseName, string.Empty);
			dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
			// Counts the sheet's rows in the current domain, matching the SheetId that
			// AddRasterTiles stores with each insert.
			string sqlClause = "SELECT count(*) FROM " + dataBaseName + ".PV.RasterTile\r\n" +
								"                                WHERE " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId\r\n" +
								"                                AND " + dataBaseName + ".PV.RasterTile.SheetId = @SheetId ";

			
			using (DataAccessSession<SqlDataExceptionHandlerTile> device = new DataAccessSession<SqlDataExceptionHandlerTile>(connect, businessResult))
			{
				using (DataAccessCommand command = device.CreateSqlCommand(sqlClause))
				{
					command.ClearParams();
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId));

					// The scalar result is read before the success check, and its Value is stored
					// whatever that check finds.
					int count = command.ExecuteScalar().CommandResultAsInt.Value;

					if (businessResult.IsSuccess)
					{
						device.Complete();
					}

					businessResult.Value = count;
				}
			}

			return businessResult;
		}

		internal static void DeleteRasterTiles(List<Guid> sheetIds, BusinessResult businessResult, Connect connect)
		{
			ParameterHelper.CheckNullParameter(sheetIds, "sheetIds");
			ParameterHelper.CheckNullParameter(connect, "connect");

			// As in the other methods, a result created here is not seen by the caller.
			if (businessResult == null)
				businessResult = new BusinessResult();

			// Kept unbracketed here; brackets are added only if the delete below is needed.
			var dataBaseName = connect.CurrentConnection.Database;
            dataBaseName = GetDbGeoName(dataBaseName, string.Empty);

            // A local connection is derived from the caller's and is always released in the
            // finally block, including after the early return on a SQL error.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                List<Guid> mapObjectIds = new List<Guid>();

                //récupère les id des Objets dont il faut supprimer les tuiles raster
                string sqlClause = "SELECT PV.MapObject.Id \r\n" +
                                   "                                                        FROM PV.MapObject\r\n" +
                                   "                                                            INNER JOIN PV.ObjectBusinessKind ON (PV.MapObject.ObjectBusinessKindId = PV.ObjectBusinessKind.Id AND PV.ObjectBusinessKind.MapObjectKindId = @MapObjectKindId)\r\n" +
                                   "                                                                        WHERE PV.MapObject.SheetId in (Select Id From @SheetIds)\r\n" +
                                   "                                                                        AND PV.MapObject.DomainId = @DomainId";

                using (SqlCommand command = connectLocal.CreateSqlCommand(sqlClause))
                {
					command.Parameters.Clear();
                    // The sheet ids travel as a table-valued parameter, so any number of sheets is
                    // matched in one query.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", sheetIds));
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// Only map objects whose business kind has the ObjectRaster kind are
					// collected; tiles of other objects are left untouched.
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@MapObjectKindId", (int)EnumMapObjectKind.ObjectRaster));

					using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							mapObjectIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
						}
					}
				}


                //supprime toutes les raster tiles dont les mapObjectIds de la sélection
                if (mapObjectIds.Count > 0)
                {
					dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
                    string sqlClause1 = "DELETE FROM " + dataBaseName + ".PV.RasterTile\r\n" +
                                        "                                                                        WHERE " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId\r\n" +
                                        "                                                                        AND " + dataBaseName + ".PV.RasterTile.MapObjectId IN (SELECT Id FROM @MapObjectIds) ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(sqlClause1))
                    {
						command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The collected ids are passed as a second table-valued parameter, so all
                        // their tiles in the domain go in one statement, across every sheet.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));
						command.ExecuteNonQuery();
					}
                }
            }
            catch (SqlException se)
            {
                // The error is recorded in businessResult and the method returns; the finally
                // block still releases the local connection.
                SqlDataExceptionHandlerMapObject sqlExceptionHandler = new SqlDataExceptionHandlerMapObject();
                sqlExceptionHandler.Analyze(se, businessResult);
                return;
            }
            finally
            {
				DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
		}

		internal static string GetDbGeoName(string dataBaseName, string format)
		{
            // InitializationRule turns the current database name into the geo database name; every
            // method in this class relies on it.
            string result = new InitializationRule().GetDbGeoName(dataBaseName);
			// A null or empty format returns the bare name; otherwise the format is applied with
			// the name as {0}, so "[{0}]" turns geoName into [geoName].
			if (EnumerableHelper.IsNullOrEmpty(format))
				return result;

			return String.Format(CultureInfo.InvariantCulture, format, result);
		}

        public static void CheckRasterMapObject(Guid mapObjectId, Guid sheetId, out BusinessResult businessResult)
        {
            // Set first so the out parameter is assigned even when the geo database does not exist
            // and nothing is checked.
            businessResult = new BusinessResult();

			string sqlClauseTest = string.Empty;
			bool resultat;
			using (Connect connect = new Connect())
            {
                connect.Open();

                var dataBaseName = connect.CurrentConnection.Database;
                dataBaseName = GetDbGeoName(dataBaseName, string.Empty);
                SqlHelper sqlHelperTmp = new SqlHelper(connect.CurrentConnection.DataSource);
                bool result = sqlHelperTmp.ExistBase(dataBaseName);

                if (result)
                {
					dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
					using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                    {
                        // Runs against the current database and returns 1 when the sheet is linked
                        // to the current domain and the map object is in that same domain; it does
                        // not check that the map object belongs to the sheet.
                        sqlClauseTest = "IF EXISTS (\r\n" +
											"                                                            SELECT PV.Sheet_Domain.SheetId, PV.MapObject.Id FROM PV.Sheet_Domain, PV.MapObject \r\n" +
												"                                                                WHERE \r\n" +
													"                                                                    PV.Sheet_Domain.SheetId = @SheetId\r\n" +
													"                                                                    AND PV.MapObject.Id = @MapObjectId\r\n" +
													"                                                                    AND PV.MapObject.DomainId = PV.Sheet_Domain.DomainId\r\n" +
													"                                                                    AND PV.Sheet_Domain.DomainId = @DomainId\r\n" +
									"\t\t\t                                                    )\r\n" +
									"\t\t\t                                            SELECT 1\r\n" +
                                                    "                                                    ELSE\r\n" +
                                                    "                                                        SELECT 0;";

                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(sqlClauseTest))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", mapObjectId));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId));

                                // As with the other IF EXISTS queries, the scalar is always an
                                // int, 1 or 0.
                                if ((int)command.ExecuteScalar() == 1)
                                    resultat = true;
                                else
                                    resultat = false;
                            }
                            
                            // When the check fails, every tile of the map object in the current
                            // domain is deleted from the geo database, whatever sheet it was
                            // stored for.
                            if (!resultat)
                            {
                                //si il n y a pas de MapObject pour cette carte, supprimer les TileRaster pour cet objet (S'il y en a).
                                string sqlClauseDelete = "DELETE FROM " + dataBaseName + ".PV.RasterTile\r\n" +
                                                         "                                                                        WHERE " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId\r\n" +
                                                         "                                                                        AND " + dataBaseName + ".PV.RasterTile.MapObjectId=@MapObjectId ";

                                using (SqlCommand commandDelete = connect.CreateSqlCommand(sqlClauseDelete))
                                {
                                    commandDelete.Parameters.Clear();
                                    commandDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    commandDelete.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", mapObjectId));
                                    commandDelete.ExecuteNonQuery();
                                }
                            }

                        }
                        catch (SqlException se)
                        {
                            SqlDataExceptionHandlerMapObject sqlExceptionHandler = new SqlDataExceptionHandlerMapObject();
                            sqlExceptionHandler.Analyze(se, businessResult);
                        }

                        if (!businessResult.HasViolations())
                            transactionScope.Complete();
                    }
                }
            }
        }

		internal static BusinessResult<Rectangle2d> GetBoundingFromTiles(ConnectBase connect)
		{
			BusinessResult<Rectangle2d> result = new BusinessResult<Rectangle2d>();
			// Starting at the opposite extremes lets the first tile set all four bounds.
			double minX = double.MaxValue;
			double maxX = double.MinValue;
			double minY = double.MaxValue;
			double maxY = double.MinValue;
			using (DataAccessSession<SqlDataExceptionHandlerTile> device = new DataAccessSession<SqlDataExceptionHandlerTile>(connect, result))
			{
				string dataBaseName = GetDbGeoName(device.Connection.CurrentConnection.Database, "[{0}]");
				// Only tiles whose quadkey is exactly 13 characters long are used, across the
				// whole domain rather than one sheet or object.
				string sqlClauseReturn = "SELECT " + dataBaseName + ".PV.RasterTile.QuadKey as QuadKey\r\n" +
								"                                          FROM " + dataBaseName + ".PV.RasterTile\r\n" +
								"                                    WHERE Len(" + dataBaseName + ".PV.RasterTile.QuadKey) = @LongQuadKey\r\n" +
								"                                          AND " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId ;";

				using (DataAccessCommand commandAssoss = device.CreateSqlCommand(sqlClauseReturn))
				{
					commandAssoss.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					commandAssoss.Parameters.Add(SqlQueryService.CreateIntParameter("@LongQuadKey", 13));

					using (DataAccessReaderResult reader = commandAssoss.ExecuteReader())
					{
						while (reader.Read())
						{
					        // The spherical Mercator world schema turns each quadkey into that
					        // tile's extent in map coordinates.
					        TileSchema tileSchema = TileSchema.CreateSphericalMercatorWorldSchema();
							var tileRectangle = tileSchema.GetTileExtent(new TileIndex(reader.GetValue<string>("QuadKey")));
							// The comparisons treat TopLeft as minimum X and maximum Y and
							// BottomRight as maximum X and minimum Y, that is, Y grows upward.
							if (tileRectangle.TopLeft.X < minX)
							{
								minX = tileRectangle.TopLeft.X;
							}
							if (tileRectangle.TopLeft.Y > maxY)
							{
								maxY = tileRectangle.TopLeft.Y;
							}
							if (tileRectangle.BottomRight.X > maxX)
							{
								maxX = tileRectangle.BottomRight.X;
							}
							if (tileRectangle.BottomRight.Y < minY)
							{
								minY = tileRectangle.BottomRight.Y;
							}
						}
					}

					// The session is completed only when reading succeeded; the rectangle below is
					// built either way.
					if (result.IsSuccess)
					{
						device.Complete();
					}
				}
			}

			// With no matching tile the extremes keep their starting values, so the origin is
			// (double.MaxValue, double.MaxValue) and the width and height passed are negative
			// infinity, because double.MinValue minus double.MaxValue overflows.
			result.Value = new Rectangle2d(minX, minY, (maxX - minX), (maxY - minY));

			return result;
		}

		internal static BusinessResult<Guid> LoadMapObjectIdForUnusedRasterTiles(ConnectBase connect, Guid sheetId)
		{
			BusinessResult<Guid> result = new BusinessResult<Guid>();
			// Guid.Empty is returned when the sheet has no tile in the current domain.
			result.Value = Guid.Empty;
			using (DataAccessSession<SqlDataExceptionHandlerTile> device = new DataAccessSession<SqlDataExceptionHandlerTile>(connect, result))
			{
				var dataBaseName = connect.CurrentConnection.Database;
				dataBaseName = GetDbGeoName(dataBaseName, string.Empty);
				dataBaseName = String.Format(CultureInfo.InvariantCulture, "[{0}]", dataBaseName);
				// TOP 1 without ORDER BY means that, when several map objects have tiles on the
				// sheet, any one of them may be returned.
				string sqlClauseReturn = "SELECT TOP 1 " + dataBaseName + ".PV.RasterTile.MapObjectId as TileMapObjectId\r\n" +
									"                                          FROM " + dataBaseName + ".PV.RasterTile\r\n" +
									"                                    WHERE " + dataBaseName + ".PV.RasterTile.SheetId = @SheetId AND " + dataBaseName + ".PV.RasterTile.DomainId = @DomainId ;";

				using (DataAccessCommand commandAssoss = device.CreateSqlCommand(sqlClauseReturn))
				{
					commandAssoss.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					commandAssoss.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId));

					using (DataAccessReaderResult reader = commandAssoss.ExecuteReader())
					{
						// The loop runs at most once because the query returns at most one row.
						while (reader.Read())
						{
							result.Value = reader.GetValue<Guid>("TileMapObjectId");
						}
					}
				}

				// The session is completed only on success; result.Value keeps whatever was read,
				// or Guid.Empty.
				if (result.IsSuccess)
				{
					device.Complete();
				}
			}

			return result;
		}
	}
}
