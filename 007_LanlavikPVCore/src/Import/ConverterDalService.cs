/*
 * Reads and writes converter rows and their format rows in PV.IEConverter and PV.IEFormat on SQL
 * Server. LoadIEConverters selects converters joined to their formats and packs the rows into a
 * DataContainer stream. Outside sync it loads one converter by Id; during sync it loads an
 * optional set of Ids. UpdateIEConverters, AddIEConverters and DeleteIEConverters each run a
 * two-statement batch that touches the converter row and its format row together, limited to the
 * current DomainId. The optional SyncConcept is handed to SyncSqlQueryService on each write
 * command.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel.Streaming;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
	public class ConverterDalService
	{
		/// <summary>
		/// Left null by the parameterless constructor. UpdateIEConverters, AddIEConverters and
		/// DeleteIEConverters all pass it to SyncSqlQueryService.
		/// </summary>
		public SyncConcept SyncConcept { get; set; }

		public ConverterDalService() {}
		public ConverterDalService(SyncConcept syncConcept) { SyncConcept = syncConcept; }
		
		public ResponseConverter LoadIEConverters(ConverterParameters converterParameters)
		{	ResponseConverter response = new ResponseConverter();
			SyncSqlQueryService.CheckSyncNullParameter(converterParameters.Filter.FilterInfoLevels == FilterInfoLevels.Sync);
			MemoryStream stream;
			using (Connect connect = new Connect())
			{
				connect.Open();
				string query = @"@SELECT 
	                                        PV.IEConverter.DLL, 
	                                        PV.IEConverter.Id, 
	                                        PV.IEConverter.AssemblyName, 
	                                        PV.IEConverter.Version, 
	                                        PV.IEConverter.TypeName, 
                                            PV.IEFormat.Id as IEFormatId, 
                                            PV.IEFormat.NameResourceId, 
                                            PV.IEFormat.Extension, 
                                            PV.IEFormat.IsSpecific 
                                        @FROM PV.IEConverter 
                                            INNER JOIN PV.IEFormat ON PV.IEFormat.IEConverterId = PV.IEConverter.Id ";
				response.Br = new BusinessResult();
				// Outside sync, one converter is loaded by Id, visible when it belongs to the
				// current domain or to the shared domain behind @LanlavikDomainId.
				if (converterParameters.Filter.FilterInfoLevels != FilterInfoLevels.Sync)
				{
					query += " @WHERE (PV.IEConverter.DomainId = @DomainId OR PV.IEConverter.DomainId = @LanlavikDomainId) AND PV.IEConverter.Id = @Id ;";
				}
				else if (converterParameters.Filter.SyncFilter != null && converterParameters.Filter.SyncFilter.IdsToLoad != null && converterParameters.Filter.SyncFilter.IdsToLoad.Count > 0)
				{
					// With sync and a non-empty IdsToLoad, the rows are limited to those Ids. With
					// sync and no Ids, nothing is appended, so every joined row is read.
					query += " AND PV.IEConverter.Id IN (SELECT id FROM @Ids) ;";
				}
				try
				{
					using (SqlCommand cmd = connect.CreateSqlCommand(query))
					{
						// The command goes through SqlQueryService.CompleteQuery with the table
						// and key column before any parameter is added.
						SqlQueryService.CompleteQuery(cmd, "PV.IEConverter", "Id");
						// Parameters are added under the same conditions that shaped the query
						// text, so each placeholder in it gets one value.
						if (converterParameters.Filter.FilterInfoLevels != FilterInfoLevels.Sync)
						{
							cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", converterParameters.IdConverter));
							cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
							cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						}
						else if (converterParameters.Filter.SyncFilter != null && converterParameters.Filter.SyncFilter.IdsToLoad != null && converterParameters.Filter.SyncFilter.IdsToLoad.Count > 0)
						{
							cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", converterParameters.Filter.SyncFilter.IdsToLoad));
						}
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							// A DataContainer is built only when rows exist. Otherwise an empty
							// stream is returned, which LoadData in the sync service reads as no
							// data.
							if (reader.HasRows)
							{
								stream = new MemoryStream();
								DataContainer.CreateFrom(reader, stream, DataContainerVersion.Latest);
								// Rewinding to 0 lets the caller read from the start what
								// CreateFrom has just written.
								stream.Position = 0;
                                response.Stream = stream;
							}
							else
							{
                                response.Stream = new MemoryStream();
							}
						}
					}
				}
				catch (SqlException sqlEx)
				{
					// The SQL error is recorded in response.Br and Stream is left unset.
					new SqlDataExceptionHandler<ImportParameters>().Analyze(sqlEx, response.Br);
					return response;
				}
			}
			return response;
		}
		
		public BusinessResult UpdateIEConverters(List<DllConverter> converters)
		{
			ParameterHelper.CheckNullParameter(converters, "converters");
			BusinessResult br = new BusinessResult();
			// Two updates run per converter: the converter row by Id and its format row by
			// IEFormatId. Both are restricted to the current DomainId, so a row from another
			// domain matches nothing and stays unchanged.
			string query = @" UPDATE  PV.IEConverter 
                                                SET AssemblyName = @AssemblyName,
                                                      DLL = @DLL, Version = @Version, TypeName = @TypeName
                                            Where Id = @Id And DomainId = @DomainId 

                                    UPDATE  PV.IEFormat
                                                SET NameResourceId = @NameResourceId, 
                                                    Extension = @Extension, 
                                                    IsSpecific = @IsSpecific
                                            WHERE Id = @IEFormatId AND DomainId = @DomainId ";
			// RequiresNew gives this batch its own transaction, so all converters in the list
			// commit together or not at all.
			using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
				using (Connect connect = new Connect())
				{
					connect.Open();
					try
					{
						using (var cmd = connect.CreateSqlCommand(query))
						{
							// Context setup on the command is done once. The context parameter
							// itself is re-added inside the loop because Parameters.Clear removes
							// it.
							SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);
							foreach (var converter in converters)
							{
								// One command is reused for every converter, so the previous
								// converter's values must be cleared before the next set is added.
								cmd.Parameters.Clear();
								SyncSqlQueryService.AddContextParameter(this.SyncConcept, cmd);
								cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", converter.Id));
								cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@AssemblyName", converter.AssemblyName));
								cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Version", converter.Version));
								cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@TypeName", converter.TypeName));
								cmd.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@DLL", converter.Dll as Byte[]));
								cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IEFormatId", converter.IEFormatId));
								cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@NameResourceId", converter.IEFormatNameResourceId));
								cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Extension", converter.IEFormatExtension));
								cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSpecific", converter.IEFormatIsSpecific));
								cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								cmd.ExecuteNonQuery();
							}
						}
					}
					catch (SqlException sqlEx)
					{
						new SqlDataExceptionHandler<object>().Analyze(sqlEx, br);
						// Returning here disposes the scope without Complete, so updates already
						// run for earlier converters are rolled back too.
						return br;
					}
				}
				// A violation recorded in br without an exception also leaves the transaction
				// uncompleted.
				if (!br.HasViolations())
					transaction.Complete();
			}
			return br;
		}
		
		/// <summary>
		/// The caller's connection goes to a DataAccessSession that reports SQL errors into br. The
		/// session is completed only when br stays successful.
		/// </summary>
		public BusinessResult AddIEConverters(List<DllConverter> converters, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(converters, "converters");
			BusinessResult br = new BusinessResult();
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
			{
				// The converter row is inserted before its format row because the format row
				// references it through IEConverterId. Both statements share the same @DomainId
				// and @IEConverterId values.
				const string query = "  INSERT INTO PV.IEConverter (Id, DomainId, AssemblyName, DLL, Version, TypeName) " + 
                                            "VALUES (@IEConverterId, @DomainId, @AssemblyName, @DLL, @Version, @TypeName);" + "\r\n\r\n" + 
                                        "INSERT INTO PV.IEFormat(Id, NameResourceId, IEConverterId, DomainId, Extension, IsSpecific)" + 
                                           "VALUES(@IEFormatId, @NameResourceId, @IEConverterId, @DomainId, @Extension, @IsSpecific); ";
				foreach (DllConverter converter in converters)
				{
					// Null entries are skipped without being reported.
					if (converter != null)
					{
						using (DataAccessCommand command = session.CreateSqlCommand(query))
						{
							command.ClearParams();
							command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
							command.SetParam("@IEConverterId", converter.Id);
                            command.SetParam("@AssemblyName", converter.AssemblyName);
                            command.SetParam("@Version", converter.Version);
                            command.SetParam("@TypeName", converter.TypeName);
                            command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@DLL", converter.Dll as Byte[]));
                            command.SetParam("@IEFormatId", converter.IEFormatId);
                            command.SetParam("@NameResourceId", converter.IEFormatNameResourceId);
                            command.SetParam("@Extension", converter.IEFormatExtension);
                            // IsSpecific is sent as an int here, while UpdateIEConverters sends it
                            // as a smallint parameter.
                            command.SetParam("@IsSpecific", (int)converter.IEFormatIsSpecific);
                            SyncSqlQueryService.UseContextInQuery(this.SyncConcept, command);
                            command.ExecuteNonQuery();
                        }
						// After a failed insert the remaining converters are not attempted, and
						// the session is not completed.
						if (!br.IsSuccess)
						{
							break;
						}
					}
				}
				if (br.IsSuccess)
					session.Complete();
			}
			return br;
		}
		
		public BusinessResult DeleteIEConverters(List<Guid> converterIds, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(converterIds, "converterIds");
			BusinessResult br = new BusinessResult();
			// An empty list returns a successful result without creating a session.
			if (converterIds.Count > 0)
			{
				using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
				{
					// Format rows are deleted before their converters, since they reference them
					// through IEConverterId. Both deletes use the same Id table and the current
					// DomainId.
					const string query = "  DELETE PV.IEFormat\r\n                                                FROM PV.IEFormat\r\n                                                WHERE PV.IEFormat.IEConverterId IN (SELECT Id FROM @ConverterIds)\r\n                                                  AND PV.IEFormat.DomainId = @DomainId;\r\n\r\n                                                DELETE PV.IEConverter \r\n\t\t\t\t\t\t\t\t\t\t\t    FROM PV.IEConverter \r\n\t\t\t\t\t\t\t\t\t\t\t    WHERE PV.IEConverter.Id IN (SELECT Id FROM @ConverterIds)\r\n\t\t\t\t\t\t\t\t\t\t\t      AND PV.IEConverter.DomainId = @DomainId;";

					using (DataAccessCommand command = session.CreateSqlCommand(query))
					{
						command.ClearParams();
						command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
						command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ConverterIds", converterIds));
						SyncSqlQueryService.UseContextInQuery(this.SyncConcept, command);
						command.ExecuteNonQuery();
					}
					if (br.IsSuccess)
						session.Complete();
				}
			}
			return br;
		}
	}
}
