/*
 * Loads units by Id in one query, accepting units of either the current domain or the Lanlavik
 * domain. The SELECT is built from text: its resource-string joins and column expressions depend
 * on flags returned by SqlQueryService. Each row's name and symbol are then chosen from plain
 * columns or resource texts, with fallbacks.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.Progiciel.Data;

		public class UnitLoader
		{
			private readonly Connect _connect;
			private readonly BusinessResult _businessResult;

			public UnitLoader(BusinessResult br, Connect connect)
			{
				this._connect = connect;
				_businessResult = br;
			}

			public Units Load(HashSet<Guid> unitIds)
			{
				Units units = new Units();

				// An empty set returns an empty Units without opening a session.
				if (unitIds.IsNullOrEmpty<Guid>())
					return units;

				using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this._connect, this._businessResult))
				{
					Boolean symbolResourceStringJoin = false;
					// The out flag decides the column expression below. When it is true, Text is
					// read through ISNULL with a SymbolResource_fr fallback, so the returned join
					// text must then define that alias; the name resource follows the same rule.
					String symbolResourceJoin = SqlQueryService.GetResourceStringJoin("PV.Unit", "SymbolResource", "SymbolResourceId", out symbolResourceStringJoin);

					Boolean nameResourceStringJoin = false;
					String nameResourceJoin = SqlQueryService.GetResourceStringJoin("PV.Unit", "NameResource", "NameResourceId", out nameResourceStringJoin);

					String queryGetUnit = @"SELECT 
    PV.Unit.Id, 
    PV.Unit.Conversion,
    PV.Unit.Symbol as Symbol,
    PV.Unit.Name,";
					if (symbolResourceStringJoin)
						queryGetUnit += @"
    ISNULL(SymbolResource.Text,SymbolResource_fr.Text) ";
					else
						queryGetUnit += @"
    SymbolResource.Text ";

					queryGetUnit += @"as SymbolResource,";

					if (nameResourceStringJoin)
						queryGetUnit += @"
    ISNULL(NameResource.Text,NameResource_fr.Text) ";
					else
						queryGetUnit += @"
    NameResource.Text ";

					// Units from either domain match, so Ids from both the current domain and the
					// Lanlavik domain resolve.
					queryGetUnit += @"    as NameResource,
    PV.Unit.UnitKindCode
FROM PV.Unit " + symbolResourceJoin + nameResourceJoin + @" WHERE PV.Unit.Id IN (SELECT Id FROM @UnitIds)
    AND (PV.Unit.DomainId = @DomainId OR PV.Unit.DomainId = @LanlavikDomainId);";

					using (DataAccessCommand cmd = session.CreateSqlCommand(queryGetUnit))
					{					
						cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
						cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
						cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", unitIds));

						using (DataAccessReaderResult reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								Unit unit = new Unit();
								unit.Id = reader.GetGuidValue("Id");
								// Name prefers the plain Name column and falls back to the
								// resource text when that column is empty.
								unit.Name = reader.GetValue<String>("Name", String.Empty);
								if (unit.Name.IsEmpty())
									unit.Name = reader.GetValue<String>("NameResource", String.Empty);
								// Symbol takes the opposite precedence: the resource text first,
								// then the plain Symbol column.
								unit.Symbol = reader.GetValue<String>("SymbolResource", String.Empty);
								if (unit.Symbol.IsEmpty())
									unit.Symbol = reader.GetValue<String>("Symbol", String.Empty);
								unit.UnitKindCode = reader.GetValue<String>("UnitKindCode", String.Empty);
								unit.Conversion = reader.GetValue<Decimal>("Conversion");

								// Units.Add overwrites by Id, so a repeated Id keeps the last row
								// read.
								units.Add(unit);
							}
						}
					}

					if (_businessResult.IsSuccess)
						session.Complete();
				}

				return units;
			}
		}
}
