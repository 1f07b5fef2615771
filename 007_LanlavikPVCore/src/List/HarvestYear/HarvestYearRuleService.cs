/*
 * Holds the business rules for harvest years, each checked by running SQL directly in its own
 * RequiresNew transaction scope. One rule finds an existing harvest year with the same YearId in
 * the current domain and records a uniqueness violation. The other rule allows deleting only the
 * first or last harvest year of the domain and records a violation for any other id. SQL
 * exceptions are passed to the harvest-year exception handler, which writes into the same
 * BusinessResult.
 */
namespace Lanlavik.PV.Core.List.HarvestYear
{
	public class HarvestYearRuleService : Lanlavik.ServiceModel.ServiceBase
	{
		#region public methods
		/// <summary>
		/// Returns the Id of an existing row with the same YearId in the current domain, or null
		/// when none exists. A match also adds an error violation on the entity's DefaultYearId
		/// property.
		/// </summary>
		public System.Nullable<System.Guid> CheckUnicity(Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear, Lanlavik.Data.BusinessResult businessResult)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(harvestYear, "harvestYear");

			System.Nullable<System.Guid> result = null;

			// si le résultat n'est pas initialisé avant l'appel de la règle, on le fait
			if (businessResult == null)
			{
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			// RequiresNew runs the lookup in its own transaction, independent of any ambient one
			// the caller holds.
			using (var ambientScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
			{
				using (var connect = new Lanlavik.Progiciel.Data.Connect())
				{
					connect.Open();

					try
					{
						string statement = @"SELECT TOP 1 PV.HarvestYear.Id
                                                                FROM PV.HarvestYear
                                                                WHERE PV.HarvestYear.YearId = @YearId
                                                                AND PV.HarvestYear.DomainId = @DomainId";
						using (var command = connect.CreateSqlCommand(statement))
						{
							command.Parameters.Clear();
							command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntParameter("@YearId", harvestYear.YearId));
							// This parameter must supply the @DomainId the statement references,
							// limiting the search to the current domain.
							command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());

							using (var reader = command.ExecuteReader())
							{
								// TOP 1 yields at most one row, so the loop assigns result at most
								// once.
								while (reader.Read())
								{
									result = Lanlavik.PV.Common.Sync.SyncSqlQueryService.GetEntityId<System.Guid>(reader, "Id");
								}
							}

							if (result != null)
							{
								// The YearId is passed as the message argument; for example an
								// existing 2023 row yields a violation formatted with "2023".
								businessResult.EntitiesRef[harvestYear].PropertiesRef["DefaultYearId"].Violations.Add(
									Lanlavik.Data.BusinessErrorKindsPV.EntityRef.Unicity, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.HarvestYear.%Activity%.Message.HarvestYearUnicityError", new string[] { harvestYear.YearId.ToString() });
							}
						}
					}
					catch (Microsoft.Data.SqlClient.SqlException exception)
					{
						// Analyzing the exception does not rethrow, so execution falls through to
						// completing the scope and returns whatever result held before the
						// failure.
						new SqlDataExceptionHandlerHarvestYear().Analyze(exception, businessResult);
					}

					ambientScope.Complete();
				}
			}

			return result;
		}

		/// <summary>
		/// For each id, asks the database whether it is the domain's lowest-YearId row (1),
		/// highest-YearId row (2) or neither (0), and adds a general error violation for every 0.
		/// </summary>
		public void CheckDeletingHarvestYears(System.Collections.Generic.List<System.Guid> harvestYearIds, Lanlavik.Data.BusinessResult businessResult)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");

			// si le résultat n'est pas initialisé avant l'appel de la règle, on le fait
			if (businessResult == null)
			{
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			using (var ambientScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
			{
				using (var connect = new Lanlavik.Progiciel.Data.Connect())
				{
					connect.Open();

					try
					{
						// With years 2020, 2021 and 2022 in the domain, 2020's id yields 1, 2022's
						// id yields 2 and 2021's id yields 0. An id not in the domain also yields
						// 0. A domain with a single year returns 1 for it.
						string checkStatement = @"IF EXISTS (SELECT Id 
			                                                FROM PV.HarvestYear 
			                                                WHERE DomainId = @DomainId 
			                                                AND @HarvestYearId = (SELECT TOP 1 Id 
				                                                FROM PV.HarvestYear 
				                                                WHERE DomainId = @DomainId
				                                                ORDER BY YearId ASC)
			                                                )
	                                                -- c'est la première campagne
	                                                SELECT 1;
                                                ELSE
	                                                BEGIN
		                                                IF EXISTS (SELECT Id 
			                                                FROM PV.HarvestYear 
			                                                WHERE DomainId = @DomainId 
			                                                AND @HarvestYearId = (SELECT TOP 1 Id 
				                                                FROM PV.HarvestYear 
				                                                WHERE DomainId = @DomainId
				                                                ORDER BY YearId DESC)
			                                                )
			                                                -- c'est la dernière campagne
			                                                SELECT 2;
		                                                ELSE
			                                                -- ce n'est ni la première ni la dernière campagne
			                                                SELECT 0;
	                                                END";

						// One command is reused for every id; parameters are cleared and re-added
						// each pass so they do not pile up.
						using (var command = connect.CreateSqlCommand(checkStatement))
						{
							foreach (var harvestYearId in harvestYearIds)
							{
								command.Parameters.Clear();
								command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
								command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
								// The scalar is parsed with the invariant culture to get 0, 1 or
								// 2.
								int checkDelete = System.Int32.Parse(command.ExecuteScalar().ToString(), System.Globalization.CultureInfo.InvariantCulture);

								if (checkDelete == 0)
								{
									// The violation has no message argument, so several blocked
									// ids add several identical violations.
									businessResult.Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.HarvestYear.%Activity%.Message.MessageUndeleteError");
								}
							}
						}
					}
					catch (Microsoft.Data.SqlClient.SqlException exception)
					{
						new SqlDataExceptionHandlerHarvestYear().Analyze(exception, businessResult);
						// Returning here skips Complete, so the scope is disposed without being
						// completed; an empty id list runs no query and completes normally.
						return;
					}

					ambientScope.Complete();
				}
			}
		}
		#endregion
	}
}
