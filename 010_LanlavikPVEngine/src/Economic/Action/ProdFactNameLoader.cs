/*
 * Looks up names for equipment, supply and farm-labor ids in the current domain and exposes them
 * as three id-to-name maps. Load runs one query per kind through a private helper that takes the
 * table name. Load must be called before the properties are read, since they stay null until then.
 * Ids with no matching row are absent from their map.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanlavik.PV.Engine.Economic.Action
{
    internal class ProdFactNameLoader
    {
		private readonly Connect _connect;
		private readonly BusinessResult _businessResult;

        public Dictionary<Guid, string> Equipments { get; private set; }
        public Dictionary<Guid, string> Supplies { get; private set; }
        public Dictionary<Guid, string> FarmLabors { get; private set; }

		public ProdFactNameLoader(BusinessResult businessResult, Connect connect)
		{
			_businessResult = businessResult;
			_connect = connect;
		}

		public void Load(HashSet<Guid> equipmentIds, HashSet<Guid> supplyIds, HashSet<Guid> farmLaborIds)
        {
			this.Equipments =  Load(equipmentIds, "Equipment");
			Supplies = Load(supplyIds, "Supply");
			FarmLabors = Load(farmLaborIds, "Third");
        }
        
		/// <summary>
		/// tableName is placed into the SQL text with string.Format, and Load passes only fixed
		/// literals, while the ids and domain are bound as parameters. A null or empty set returns
		/// an empty dictionary without opening a session.
		/// </summary>
		private Dictionary<Guid, string> Load(HashSet<Guid> prodFactids, string tableName)
		{
            Dictionary<Guid, string> dictionary = new Dictionary<Guid, string>();
			if (prodFactids == null || prodFactids.Count == 0)
				return dictionary;

			using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
			{
				string query = string.Format(CultureInfo.InvariantCulture, @"
SELECT Id, Name
FROM PV.{0} 
WHERE DomainId = @DomainId AND Id IN (SELECT Id FROM @Ids);", tableName);
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
				{
					command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", prodFactids));

					using (DataAccessReaderResult dataReader = command.ExecuteReader())
					{
						while (dataReader.Read())
						{
							Guid id = dataReader.GetGuidValue("Id");
							// If an id comes back more than once, the first name read is kept.
							if (!dictionary.ContainsKey(id))
                                dictionary.Add(id, dataReader.GetStringValue("Name"));
						}
					}
				}

				if (_businessResult.IsSuccess)
					dataAccessSession.Complete();
			}
            return dictionary;
        }
    }
}
