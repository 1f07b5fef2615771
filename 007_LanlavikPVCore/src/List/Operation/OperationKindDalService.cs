/*
 * Loads the operation kinds that have an aspect row in the same domain, optionally leaving out a
 * set of support kinds given as a flags value. LoadOperationKinds validates the filter, opens a
 * session on the given connection, and depends on BuildLoadOperationKindsQuery and
 * SetLoadOperationKindsCmdParameters agreeing. Both compare the same SupportKinds value with None,
 * so the @SupportKindIds clause and its table parameter are always added together.
 * OperationSupportKindInfo only pairs a current and a stored SupportKinds value.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Sync;



namespace Lanlavik.PV.Core.List.Operation
{
	public sealed class OperationSupportKindInfo
	{
		public SupportKinds Current
		{
			get;
			set;
		}

		public SupportKinds Stored
		{
			get;
			set;
		}
	}


	public static class OperationKindDalService
	{
		/// <summary>
		/// Returns the collection inside the result, so callers read both the rows and the success
		/// state from one object.
		/// </summary>
		public static BusinessResult<OperationKindCollection> LoadOperationKinds(OperationKindFilter filter, ConnectBase connect)
		{
			// A null filter is rejected before any SQL is built, because the filter's exclusions
			// drive both the query text and the parameters.
			ParameterHelper.CheckNullParameter(filter, "operationKindFilter");

			// synch only need two infos levels
			SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == Common.BusinessFilter.FilterInfoLevels.SyncPC);

			// The session reports failures into this result, and its IsSuccess later decides
			// whether the session is completed.
			BusinessResult<OperationKindCollection> result = new BusinessResult<OperationKindCollection>
			{
				Value = new OperationKindCollection()
			};

			using (DataAccessSession<SqlDataExceptionHandler<OperationKind>> session = new DataAccessSession<SqlDataExceptionHandler<OperationKind>>(connect, result))
			{
				// The same ExcludedSupportKinds value goes to the query builder and the parameter
				// setter, keeping the NOT IN clause and @SupportKindIds in step.
				using (Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(BuildLoadOperationKindsQuery(filter.ExcludedSupportKinds)))
				{
					SetLoadOperationKindsCmdParameters(cmd.Parameters, filter.ExcludedSupportKinds);

					using (Data.SqlClient.DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							OperationKind operationKind = new OperationKind();
							operationKind.Id = reader.GetValue<int>("Id");
							// AspectId comes from the joined aspect row, so a kind with several
							// aspect rows is returned once per aspect.
							operationKind.AspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
							operationKind.SupportKindId = reader.GetValue<int>("SupportKindId");
							// Name is read from the column that GetResourceStringFromTarget adds
							// to the select list.
							operationKind.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
							result.Value.Add(operationKind);
						}
					}
				}

				// If the read failed, result is not successful and the session is left
				// uncompleted.
				if (result.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}


        /// <summary>
        /// Construit la requête pour charger les types d'opérations ayant un aspect
        /// </summary>
        /// <param name="supportKinds">Supports à exclure des filtres</param>
        /// <returns></returns>
		public static string BuildLoadOperationKindsQuery(SupportKinds supportKinds)
		{
			StringBuilder requeteSql = new StringBuilder();

			// The inner join keeps only the kinds that have an aspect in the same domain. Kinds
			// without one are never returned.
			requeteSql.AppendLine("SELECT PV_System.OperationKind.Id");
			requeteSql.AppendLine(", PV.OperationKind_Aspect.AspectId");
			requeteSql.AppendLine(", PV_System.OperationKind.SupportKindId");
			requeteSql.Append(", ");
			requeteSql.AppendLine(SqlQueryService.GetResourceStringFromTarget());
			requeteSql.AppendLine("FROM PV_System.OperationKind");
			requeteSql.AppendLine("    INNER JOIN PV.OperationKind_Aspect ON (PV.OperationKind_Aspect.OperationKindId = PV_System.OperationKind.Id");
			requeteSql.AppendLine("        AND PV.OperationKind_Aspect.DomainId = PV_System.OperationKind.DomainId)");
			requeteSql.AppendLine("WHERE PV_System.OperationKind.DomainId = @LanlavikDomainId");

			// None means no exclusion, so neither the clause nor the table parameter is used.
			if (supportKinds != SupportKinds.None)
			{
				requeteSql.AppendLine("    AND PV_System.OperationKind.SupportKindId NOT IN (SELECT Id FROM @SupportKindIds)");
			}

			requeteSql.AppendLine(";");

			return requeteSql.ToString();
		}

        /// <summary>
        /// Rensiegne les paramètres de la requête pour charger les types d'opérations ayant un aspect
        /// </summary>
        /// <param name="supportKinds">Supports à exclure des filtres</param>
        /// <param name="sqlParameters"></param>
		public static void SetLoadOperationKindsCmdParameters(IDataParameterCollection sqlParameters, SupportKinds supportKinds)
		{
			// The domain parameter name must match @LanlavikDomainId in the query.
			sqlParameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

			if (supportKinds != SupportKinds.None)
			{
				// The flags value is split into the string values of its set members.
				IEnumerable<string> supportKindsValueList = EnumHelper.GetFlagedDataValues<SupportKinds>(supportKinds);

				List<int> supportKindList = new List<int>();

				foreach (string supportKindValue in supportKindsValueList)
				{
					// A "0" string is skipped so that no zero id enters the exclusion table. For
					// example, the strings "0", "2" and "4" give a table of 2 and 4.
					if (supportKindValue != "0")
					{
						// Parse throws if a value is not numeric, which stops the load before the
						// command runs.
						int supportKindInt = Int32.Parse(supportKindValue);
						supportKindList.Add(supportKindInt);
					}
				}

				sqlParameters.Add(SqlQueryService.CreateIntTableParameter("@SupportKindIds", supportKindList));
			}
		}

	}
}
