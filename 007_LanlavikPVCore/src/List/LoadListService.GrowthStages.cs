/*
 * Loads lookup lists from SQL Server for the list service: EDI species qualifier codes, growth
 * stages, and units through another overload. The two query methods work the same way: they check
 * the filter against its LoadingLevel, add a WHERE clause for that level to a base SELECT, bind
 * the matching parameters, and read the rows into a new collection. On a SqlException a handler
 * writes into businessResult and the method returns null. For CurrentAndReferential, growth stages
 * are read twice: once for the current domain, then by a recursive call with the filter switched
 * to Referential, adding only names not already present.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Crop;

namespace Lanlavik.PV.Core.List
{
	public partial class LoadListService : ServiceBase, ILoadListService
	{
		/// <summary>
		/// Liste des codes à charger
		/// </summary>
		/// <param name="lookupEDISpeciesQualifierFilter">Filtre de recherche</param>
		/// <param name="businessResult">Résultat du traitement / Exceptions eventuelles</param>
		/// <returns>Liste des codes</returns>
		public LookupEDISpeciesQualifierCollection LoadEDISpeciesQualifiers(LookupEDISpeciesQualifierFilter lookupEDISpeciesQualifierFilter, out BusinessResult businessResult)
		{
			LookupEDISpeciesQualifierCollection lookupEDISpeciesQualifiers = null;
			businessResult = new BusinessResult();

			// Each loading level needs its own inputs: Custom needs IdsToLoad and
			// SelectedAutoCompletion needs FilterValue, because the query branches below bind
			// exactly these values.
			ParameterHelper.CheckNullParameter(lookupEDISpeciesQualifierFilter, "LookupEDISpeciesQualifierFilter");

			ParameterHelper.CheckNullParameter(lookupEDISpeciesQualifierFilter.LoadingLevel, "LoadingLevel");
			if (lookupEDISpeciesQualifierFilter.LoadingLevel == LoadingLevel.Custom)
			{
				ParameterHelper.CheckNullParameter(lookupEDISpeciesQualifierFilter.IdsToLoad, "ediSpeciesQualifierCodes");
			}

			if (lookupEDISpeciesQualifierFilter.LoadingLevel == LoadingLevel.SelectedAutoCompletion)
			{
				ParameterHelper.CheckNullParameter(lookupEDISpeciesQualifierFilter.FilterValue, "FilterValue");
			}

			using (Connect connect = new Connect())
			{
				// Ouverture de la connexion
				connect.Open();

				// The trailing space lets the clauses added below follow the WHERE directly.
				// @DomainId is bound from the Lanlavik domain helper, not from the current domain.
				string query = @"   SELECT 
										PV_System.EDISpeciesQualifier.Code,
										PV_System.EDISpeciesQualifier.Name 
									FROM PV_System.EDISpeciesQualifier 
									WHERE PV_System.EDISpeciesQualifier.DomainId = @DomainId ";


				// Only Custom, SelectedAutoCompletion and AllAutoCompletion add a clause. Any
				// other level runs the base query with no semicolon and no ordering.
				switch (lookupEDISpeciesQualifierFilter.LoadingLevel)
				{
					case LoadingLevel.Custom:
						query += @"  AND PV_System.EDISpeciesQualifier.Code in(@Codes);";

						break;

					case LoadingLevel.SelectedAutoCompletion:
						query += @"  AND Name LIKE @FilterValue ";
						query += SqlQueryService.GetCollate();
						query += ";";
						break;
					case LoadingLevel.AllAutoCompletion:
						query += @"ORDER BY Name;";

						break;
				}

				// GESTION DES EXCEPTIONS
				try
				{
					// Execution de la requete d lecture
					using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
					{
						// Clearing first means the command holds only the parameters added below.
						sqlCommand.Parameters.Clear();
						// paramètre obligatoire : lanlavikDomainId
						sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

						if (lookupEDISpeciesQualifierFilter.LoadingLevel == LoadingLevel.Custom)
						{
							// @Codes is not bound as a parameter. The helper rewrites the command
							// text built above, so this step must come after the switch has added
							// the @Codes placeholder.
							sqlCommand.CommandText = SqlQueryService.CreateStringListParameter(query, "@Codes", lookupEDISpeciesQualifierFilter.IdsToLoad);
						}

						// selon niveau de chargement voulu
						if (lookupEDISpeciesQualifierFilter.LoadingLevel == LoadingLevel.SelectedAutoCompletion)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupEDISpeciesQualifierFilter.FilterValue));
						}

						using (SqlDataReader SqlReader = sqlCommand.ExecuteReader())
						{
							// The collection is created only once the reader is open. A query with
							// no matching rows returns an empty collection, and null is left to
							// signal a SQL failure.
							lookupEDISpeciesQualifiers = new LookupEDISpeciesQualifierCollection();

							while (SqlReader.Read())
							{
								lookupEDISpeciesQualifiers.Add(new LookupEDISpeciesQualifier
								{
									Code = SqlReader.GetStringFromDataReader("Code"),
									Name = SqlReader.GetStringFromDataReader("Name"),

								});
							}
						}
					}
				}
				catch (SqlException exception)
				{
					// The caller sees the failure only through businessResult and the null return
					// value.
					new SqlDataExceptionHandlerCrop().Analyze(exception, businessResult);

					return null;
				}
			}

			return lookupEDISpeciesQualifiers;
		}
		/// <summary>
		/// Liste des stades phénologiques a charger
		/// </summary>
		/// <param name="lookupGrowthStageFilter">Filtre de recherche</param>
		/// <param name="businessResult">Résultat du traitement / Exceptions eventuelles</param>
		/// <returns>Liste des stades phénologiques</returns>
		public LookupGrowthStageCollection LoadGrowthStages(LookupGrowthStageFilter lookupGrowthStageFilter, out BusinessResult businessResult)
		{
			LookupGrowthStageCollection lookupGrowthStages = null;

			businessResult = new BusinessResult();

			// The inputs mirror the query branches: Custom needs the ids, AllAutoCompletion needs
			// a species, and SelectedAutoCompletion needs both a species and a FilterValue.
			ParameterHelper.CheckNullParameter(lookupGrowthStageFilter, "lookupGrowthStageFilter");
			ParameterHelper.CheckNullParameter(lookupGrowthStageFilter.LoadingLevel, "LoadingLevel");
			ParameterHelper.CheckNullParameter(lookupGrowthStageFilter.DataKinds, "DataKinds");

			if (lookupGrowthStageFilter.LoadingLevel == LoadingLevel.Custom)
			{
				ParameterHelper.CheckNullParameter(lookupGrowthStageFilter.IdsToLoad, "GrowthStageIds");
			}
			else if (lookupGrowthStageFilter.LoadingLevel == LoadingLevel.AllAutoCompletion)
			{
				ParameterHelper.CheckNullParameter(lookupGrowthStageFilter.BotanicalSpeciesId, "BotanicalSpeciesId");
			}
			else if (lookupGrowthStageFilter.LoadingLevel == LoadingLevel.SelectedAutoCompletion)
			{
				ParameterHelper.CheckNullParameter(lookupGrowthStageFilter.FilterValue, "FilterValue");
				ParameterHelper.CheckNullParameter(lookupGrowthStageFilter.BotanicalSpeciesId, "BotanicalSpeciesId");
			}

			using (Connect connect = new Connect())
			{
				// Ouverture de la connexion
				connect.Open();

				// GSR is the same table joined again on NationalId to get the code of the linked
				// referential stage. The LEFT OUTER join keeps stages that have no NationalId, and
				// for those rows ReferentialId and ReferentialCode are null.
				string query = @"   SELECT PV.GrowthStage.Id
										   , PV.GrowthStage.Code
										   , PV.GrowthStage.Name
										   , PV.GrowthStage.GrowthStageOrder 
										   , PV.GrowthStage.BotanicalSpeciesId
										   , PV.GrowthStage.NationalId AS ReferentialId
										   , GSR.Code AS ReferentialCode
                                           , PV.GrowthStage.SiexCode
										FROM PV.GrowthStage
										LEFT OUTER JOIN PV.GrowthStage GSR ON (PV.GrowthStage.NationalId = GSR.Id)
										WHERE PV.GrowthStage.DomainId = @DomainId ";


				// Custom matches against the @Ids table-valued parameter rather than rewriting the
				// query text.
				if (lookupGrowthStageFilter.LoadingLevel == LoadingLevel.Custom)
				{
					// chargement d'une liste de stades
					query += " AND PV.GrowthStage.Id in (Select id From @Ids)";
				}
				else if (lookupGrowthStageFilter.LoadingLevel == LoadingLevel.AllAutoCompletion)
				{
					// chargement de tous les stades 
					query += " AND PV.GrowthStage.BotanicalSpeciesId=@BotanicalSpeciesId";
				}
				else if (lookupGrowthStageFilter.LoadingLevel == LoadingLevel.SelectedAutoCompletion)
				{
					// chargement de stades filtré par nom
					query += "AND PV.GrowthStage.BotanicalSpeciesId=@BotanicalSpeciesId AND PV.GrowthStage.Name LIKE @FilterValue ";
					query += SqlQueryService.GetCollate();
				}

				// The terminator is added for every level, including levels that add no clause.
				query += ";";

				// GESTION DES EXCEPTIONS
				try
				{
					using (SqlCommand SqlCommand = connect.CreateSqlCommand(query))
					{
						SqlCommand.Parameters.Clear();

						// Binding follows the same level branches as the WHERE clauses above. A
						// level not listed here binds nothing beyond @DomainId.
						switch (lookupGrowthStageFilter.LoadingLevel)
						{
							case LoadingLevel.Custom:
								SqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupGrowthStageFilter.IdsToLoad));

								break;

							case LoadingLevel.AllAutoCompletion:
								SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", lookupGrowthStageFilter.BotanicalSpeciesId));


								break;
							case LoadingLevel.SelectedAutoCompletion:
								SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", lookupGrowthStageFilter.BotanicalSpeciesId));
								SqlCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupGrowthStageFilter.FilterValue));

								break;
						}


						// The domain bound depends on DataKinds. Referential reads the Lanlavik
						// domain, and that call also reassigns businessResult. Current and
						// CurrentAndReferential read the current domain, so the first pass of a
						// merged load returns only current stages.
						if (lookupGrowthStageFilter.DataKinds == DataKinds.Referential)
						{
							// si DataKinds = Referential alors on desactive le CurrentDomainId
							SqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
						}
						else
						{
							// si DataKinds = Current |CurrentAndReferential alors on active le CurrentDomainId
							SqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						}
						using (SqlDataReader SqlReader = SqlCommand.ExecuteReader())
						{
							lookupGrowthStages = new LookupGrowthStageCollection();

							while (SqlReader.Read())
							{
								lookupGrowthStages.Add(new LookupGrowthStage
								{
									Id = SqlReader.GetGuidFromDataReader("Id"),
									Code = SqlReader.GetStringFromDataReader("Code"),
									IsReferential = (short)(lookupGrowthStageFilter.DataKinds == DataKinds.Referential ? 1 : 0),
									Name = SqlReader.GetStringFromDataReader("Name"),
									Order = (short)SqlReader.GetIntFromDataReader("GrowthStageOrder"),
									BotanicalSpeciesId = SqlReader.GetIntFromDataReader("BotanicalSpeciesId"),
									ReferentialId = SqlReader.GetNullableGuidFromDataReader("ReferentialId"),
									ReferentialCode = SqlReader.GetStringFromDataReader("ReferentialCode"),
									SiexCode = SqlReader.GetStringFromDataReader("SiexCode")
								});
							}
						}
					}
					// Setting DataKinds to Referential makes the recursive call take the
					// Referential domain branch and stops further recursion. The caller's filter
					// is still Referential after this method returns. The recursive call also
					// replaces businessResult.
					if (lookupGrowthStageFilter.DataKinds == DataKinds.CurrentAndReferential)
					{
						// DataKinds = CurrentAndReferential
						lookupGrowthStageFilter.DataKinds = DataKinds.Referential;

						LookupGrowthStageCollection referentialLookupGrowthStages = LoadGrowthStages(lookupGrowthStageFilter, out businessResult);

						// The recursive call returns null if its own SqlException was handled, and
						// in that case nothing is merged.
						if (referentialLookupGrowthStages.IsNotNullOrEmpty())
						{
							foreach (LookupGrowthStage referentialLookupGrowthStage in referentialLookupGrowthStages)
							{
								// pas de doublon dans la collection des stades
								if (!lookupGrowthStages.Exists(item => item.Name == referentialLookupGrowthStage.Name))
								{
									lookupGrowthStages.Add(referentialLookupGrowthStage);
								}
							}
						}
					}
				}
				catch (SqlException exception)
				{
					// The growth stage handler writes the failure into businessResult, and the
					// method returns null.
					new SqlDataExceptionHandlerGrowthStage().Analyze(exception, businessResult);

					return null;
				}
			}

			return lookupGrowthStages;
		}
		/// <summary>
		/// chargement des unités 
		/// </summary>
		/// <param name="lookupUnitFilter">Filtre de chargement</param>
		/// <param name="businessResult">Résultat du traitement / Exceptions eventuelles</param>
		/// <returns>unités chargées</returns>
		public LookupUnitCollection LoadUnits(LookupUnitFilter lookupUnitFilter, out BusinessResult businessResult)
		{
			// Delegates to the overload that takes a second argument, passing null for it.
			return LoadUnits(lookupUnitFilter, null, out businessResult);
		}
	}
}
