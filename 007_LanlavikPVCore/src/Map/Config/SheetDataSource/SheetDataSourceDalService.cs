/*
 * Reads and writes sheet data sources in the PV.SheetDataSource_User table, and every query is
 * limited to the current domain id. Each public method opens its own DataAccessSession on the
 * Connect property. SQL failures are recorded in the BusinessResult, and the session is completed
 * only while that result is still successful. The connection string is kept in the Description
 * column: writes pass it through MapHelper.EncryptPwd, and ReadSheetDataSource, which both loaders
 * share, passes it through DecryptPwd. Add and Update register a sync context on their command,
 * Delete uses one, and the sync readers hand their command to SqlQueryService.CompleteQuery before
 * running it.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.BusinessFilter;
using Microsoft.Data.SqlClient;
using System.Text;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using DataAccessCommand = Lanlavik.Data.SqlClient.DataAccessCommand;
using DataAccessReaderResult = Lanlavik.Data.SqlClient.DataAccessReaderResult;
using System;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
	public class SheetDataSourceDalService
	{
		#region Fields
		/// <summary>
		/// Every method builds its session from this value, so it must be set before any call.
		/// </summary>
		public ConnectBase Connect { set; get; }
		#endregion

		#region CreateDal
		/// <summary>
		/// Inserts the items one by one through a single reused command. If br records an error,
		/// the session is not completed for the whole batch, not just for the failing item.
		/// </summary>
		public void Add(IList<Common.Map.Config.SheetDataSource.SheetDataSource> items, BusinessResult br)
		{
			#region Query
			string sqlQuery = @"
INSERT INTO [PV].[SheetDataSource_User]
           ([Id]
           ,[DomainId]
           ,[DataSourceFormatId]
           ,[Description]
           ,[Name])
     VALUES
           (@Id
           ,@DomainId
           ,@DataSourceFormat
           ,@Description
           ,@Name)";
			#endregion

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, br))
			{
				using (DataAccessCommand accessCmd = session.CreateSqlCommand(sqlQuery))
				{
					// The context query is added once, before the loop. The loop then clears the
					// parameters for each item, so the context parameter has to be added again
					// every time.
					SyncSqlQueryService.AddContextQuery(accessCmd);

					foreach (Common.Map.Config.SheetDataSource.SheetDataSource item in items)
					{
						accessCmd.ClearParams();
						SyncSqlQueryService.AddContextParameter(SyncConcept.SheetDataSource, accessCmd);

						accessCmd.SetParam("@Id", item.Id);
						accessCmd.SetParam("@DataSourceFormat", (int)item.Format);
						Lanlavik.IC.Common.ConnectionString cstr = SheetDataSourceRule.GetConnectionString(item);
						// Only the encrypted form of the connection string is stored.
						// ReadSheetDataSource undoes this with DecryptPwd when the row is loaded.
						cstr = MapHelper.EncryptPwd(cstr);
						accessCmd.SetParam("@Description", cstr.ToString());
						accessCmd.SetParam("@Name", item.Name);
						accessCmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
						accessCmd.ExecuteNonQuery();
					}

					if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
		}
		/// <summary>
		/// Deletes by a table-valued parameter of ids. Ids that belong to another domain, or that
		/// do not exist, match no row and cause no error.
		/// </summary>
		public void Delete(IList<System.Guid> ids, BusinessResult br)
		{
			#region Query
			string sqlQuery = @"
DELETE FROM PV.SheetDataSource_User
WHERE Id IN (SELECT Id FROM @Ids) AND DomainId = @DomainId";
			#endregion

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, br))
			{
				using (DataAccessCommand accessCmd = session.CreateSqlCommand(sqlQuery))
				{
					accessCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

					accessCmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					SyncSqlQueryService.UseContextInQuery(SyncConcept.SheetDataSource, accessCmd);

					accessCmd.ExecuteNonQuery();

					if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
		}
		#endregion

		#region Load
		/// <summary>
		/// Builds the query in pieces. A null filter.Ids means every source of the current domain.
		/// Otherwise the result is limited to the listed ids.
		/// </summary>
		public List<Common.Map.Config.SheetDataSource.SheetDataSource> LoadNoSync(FilterBase filter, BusinessResult br)
		{
			var query = new StringBuilder();
			var paramList = new List<SqlParameter>();

			query.Append(@"
SELECT 
    PV.SheetDataSource_User.Id,
    PV.SheetDataSource_User.DataSourceFormatId,
    PV.SheetDataSource_User.Description,
    PV.SheetDataSource_User.Name
FROM PV.SheetDataSource_User
WHERE PV.SheetDataSource_User.DomainId = @DomainId");
			paramList.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

			if (filter.Ids != null)
			{
				query.Append(@"
    AND PV.SheetDataSource_User.Id IN (SELECT Id FROM @Ids)");
				paramList.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.Ids));
			}

			string fullQuery = query.ToString();
			List<Common.Map.Config.SheetDataSource.SheetDataSource> sheetDataSources = new List<Common.Map.Config.SheetDataSource.SheetDataSource>();
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, br))
			{
				using (DataAccessCommand accessCmd = session.CreateSqlCommand(fullQuery))
				{
					// Parameters are collected in paramList while the SQL text is built, so that
					// each optional clause and its parameter are added together.
					foreach (SqlParameter param in paramList)
					{
						accessCmd.Parameters.Add(param);
					}

					using (DataAccessReaderResult readerAccess = accessCmd.ExecuteReader())
					{
						while (readerAccess.Read())
						{
							Common.Map.Config.SheetDataSource.SheetDataSource sheetDataSource = ReadSheetDataSource(readerAccess);
							sheetDataSources.Add(sheetDataSource);
						}
					}
					if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
			return sheetDataSources;
		}
		public List<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource> GetAddedOrUpdatedSync(Lanlavik.PV.Common.BusinessFilter.SyncFilter filter, BusinessResult br)
		{
			#region Query
			string sqlQuery = @"
@SELECT 
    PV.SheetDataSource_User.Id,
    PV.SheetDataSource_User.DataSourceFormatId,
    PV.SheetDataSource_User.Description,
    PV.SheetDataSource_User.Name
@FROM PV.SheetDataSource_User
@WHERE PV.SheetDataSource_User.DomainId = @DomainId";
			#endregion

			List<Common.Map.Config.SheetDataSource.SheetDataSource> sheetDataSources = new List<Common.Map.Config.SheetDataSource.SheetDataSource>();
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, br))
			{
				using (DataAccessCommand accessCmd = session.CreateSqlCommand(sqlQuery))
				{
					accessCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					SqlQueryService.CompleteQuery(accessCmd, "PV.SheetDataSource_User", "Id", null);
					using (DataAccessReaderResult readerAccess = accessCmd.ExecuteReader())
					{
						while (readerAccess.Read())
						{
							Common.Map.Config.SheetDataSource.SheetDataSource sheetDataSource = ReadSheetDataSource(readerAccess);
							sheetDataSources.Add(sheetDataSource);
						}
					}
					if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
			return sheetDataSources;
		}
		/// <summary>
		/// Uses the same marked query and CompleteQuery call as GetAddedOrUpdatedSync, but reads
		/// only the Id column of each returned row.
		/// </summary>
		public List<System.Guid> GetDeletedSync(Lanlavik.PV.Common.BusinessFilter.SyncFilter filter, BusinessResult br)
		{
			#region Query
			string sqlQuery = @"
@SELECT 
    PV.SheetDataSource_User.Id
@FROM PV.SheetDataSource_User
@WHERE PV.SheetDataSource_User.DomainId = @DomainId";
			#endregion

			List<Guid> sheetDataSourceIds = new List<Guid>();
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, br))
			{
				using (Lanlavik.Data.SqlClient.DataAccessCommand accessCmd = session.CreateSqlCommand(sqlQuery))
				{
					accessCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					SqlQueryService.CompleteQuery(accessCmd, "PV.SheetDataSource_User", "Id", null);
					using (Lanlavik.Data.SqlClient.DataAccessReaderResult readerAccess = accessCmd.ExecuteReader())
					{
						while (readerAccess.Read())
						{
							sheetDataSourceIds.Add(readerAccess.GetValue<Guid>("Id"));
						}
					}
					if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
			return sheetDataSourceIds;
		}
		/// <summary>
		/// Reads columns by name, so the order of columns in the SELECT does not matter. The format
		/// is read back as the DataSourceFormat enum from the int that Add and Update write.
		/// </summary>
		private static Common.Map.Config.SheetDataSource.SheetDataSource ReadSheetDataSource(Lanlavik.Data.SqlClient.DataAccessReaderResult result)
		{
			Common.Map.Config.SheetDataSource.SheetDataSource sheetDataSource = new Common.Map.Config.SheetDataSource.SheetDataSource
			{
				Id = result.GetGuidValue("Id"),
			};
			ConnectionString cstr = new ConnectionString(result.GetStringValue("Description"));
			cstr = MapHelper.DecryptPwd(cstr);
			// The decrypted connection string is applied to the new object through
			// SheetDataSourceRule. This is the reverse of the GetConnectionString call used on
			// write.
			SheetDataSourceRule.SetConnectionString(sheetDataSource, cstr);
			sheetDataSource.Name = result.GetStringValue("Name");
			sheetDataSource.Format = result.GetValue<DataSourceFormat>("DataSourceFormatId");
			return sheetDataSource;
		}
		#endregion

		#region UpdateDal
		/// <summary>
		/// Updates each item by Id within the current domain. An item whose Id has no row in this
		/// domain updates nothing and is not reported.
		/// </summary>
		public void Update(IList<Common.Map.Config.SheetDataSource.SheetDataSource> items, BusinessResult br)
		{
			#region Query
			string sqlQuery = @"
UPDATE PV.SheetDataSource_User
   SET DataSourceFormatId = @DataSourceFormat
      ,Description = @Description
      ,Name = @Name
 WHERE Id = @Id AND DomainId = @DomainId";
			#endregion

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, br))
			{
				using (DataAccessCommand accessCmd = session.CreateSqlCommand(sqlQuery))
				{
					accessCmd.ClearParams();
					SyncSqlQueryService.AddContextQuery(accessCmd);

					foreach (Common.Map.Config.SheetDataSource.SheetDataSource item in items)
					{
						// Parameters are cleared for each item, so the context parameter is added
						// again before the item's own values are set.
						accessCmd.ClearParams();
						SyncSqlQueryService.AddContextParameter(SyncConcept.SheetDataSource, accessCmd);

						accessCmd.SetParam("@Id", item.Id);
						accessCmd.SetParam("@DataSourceFormat", (int)item.Format);
						Lanlavik.IC.Common.ConnectionString cstr = SheetDataSourceRule.GetConnectionString(item);
						cstr = MapHelper.EncryptPwd(cstr);
						accessCmd.SetParam("@Description", cstr.ToString());
						accessCmd.SetParam("@Name", item.Name);
						accessCmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
						accessCmd.ExecuteNonQuery();
					}

					if (br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
		}
		#endregion
	}
}
