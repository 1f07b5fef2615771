/*
 * Reads livestock and domain figures from the SQL database and shapes them into data readers for
 * printed reports. The fortnight summary groups the joined rows of each average livestock and
 * fills a 24-slot array of daily meadow durations. From that array it derives the time on the
 * farm, outside and in buildings, and writes a row only when these figures match the stored
 * attendance and building times; the rows are then sorted by family and category name. The
 * effluent loader builds a filtered query and hands its open reader straight to the caller. The
 * domain indicators method computes each requested field, from SQL or the directory entry, and
 * returns them as a single-row table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using PV.Engine.Entities.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
	/// <summary>
	/// Classe de service d'accès aux données spécifiques à l'impression
	/// </summary>
	public partial class DataAccessDalService
	{
		#region Synthèse des effectifs moyens

		/// <summary>
		/// Charger la synthèse des effectifs moyens à la quinzaine
		/// </summary> 
		/// <param name="filter">Filtre de recherche</param>           
		/// <param name="connect">Connexion</param>
		/// <param name="businessResult">Conteneur de résultat [out]</param>
		/// <returns> Résultats de la requête </returns>
		public static IDataReader LoadAverageLivestockFortnight(AverageLivestockFornightPrintingFilter filter, Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");

			string sqlStatement;
			DataTable dtAverageLivestock;
			// One slot per fortnight of the year, at index fortnight order minus one; -1 marks a
			// fortnight that has no row.
			decimal[] arrayDuration = new decimal[24];
			// Adds half a month for each filled fortnight, so 24 filled fortnights give 12.
			decimal totalDuration;
			totalDuration = 0;
			// First holds the sum of the daily durations of the filled fortnights, then that sum
			// divided by 48.
			decimal averageDuration;
			averageDuration = 0;

			// A null container is replaced by a local one, so the session and the IsSuccess check
			// below always have one; the caller's own argument is not changed.
			if (businessResult == null)
			{
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			// Création d'un DataTable pour contenir les données utiles pour l'édition
			dtAverageLivestock = new DataTable() { Locale = CultureInfo.CurrentCulture };
			// Rows.Add fills these columns by position: five identifiers and names, then 24
			// fortnight durations from DEB_JAN to FIN_DEC, then the three derived times. Any
			// column added here needs a value at the same place there.
			dtAverageLivestock.Columns.Add("ID_EXPLOITATION_ANIMAUX", typeof(string));
			dtAverageLivestock.Columns.Add("ID_FAMILLE_ANIMAUX", typeof(string));
			dtAverageLivestock.Columns.Add("NOM_FAMILLE_ANIMAUX", typeof(string));
			dtAverageLivestock.Columns.Add("ID_CATEGORIE_ANIMAUX", typeof(string));
			dtAverageLivestock.Columns.Add("NOM_CATEGORIE_ANIMAUX", typeof(string));
			dtAverageLivestock.Columns.Add("DUREE_DEB_JAN", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_JAN", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_FEV", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_FEV", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_MARS", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_MARS", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_AVR", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_AVR", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_MAI", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_MAI", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_JUIN", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_JUIN", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_JUIL", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_JUIL", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_AOUT", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_AOUT", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_SEPT", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_SEPT", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_OCT", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_OCT", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_NOV", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_NOV", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_DEB_DEC", typeof(decimal));
			dtAverageLivestock.Columns.Add("DUREE_FIN_DEC", typeof(decimal));
			dtAverageLivestock.Columns.Add("TEMPS_SUR_EXPLOITATION", typeof(decimal));
			dtAverageLivestock.Columns.Add("TEMPS_A_LEXTERIEUR", typeof(decimal));
			dtAverageLivestock.Columns.Add("TEMPS_EN_BATIMENT", typeof(decimal));

			// The session wraps the command and the reader; it is completed further down only when
			// businessResult still reports success.
			using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				// Returns one row per livestock and filled fortnight. ORDER BY AL.Id keeps all
				// rows of one livestock next to each other, which the grouping loop below needs to
				// find where a livestock ends. The family name column comes from a resource lookup
				// built by SqlQueryService.
				sqlStatement =
									@"    SELECT
                                        AL.Id                                   AS ID_ANIMAUX,
                                        AL.FarmId                               AS ID_EXPLOITATION_ANIMAUX,
                                        ACK.Id                                  AS ID_FAMILLE_ANIMAUX, 
								" + SqlQueryService.GetResourceString("ACK.NameResourceId", "NOM_FAMILLE_ANIMAUX") + @" ,
                                        AC.Id                                   AS ID_CATEGORIE_ANIMAUX,
                                        AC.Name                                 AS NOM_CATEGORIE_ANIMAUX,
                                        FMP.DailyDurationMeadowPresence         AS DUREE,
                                        FMP.FortnightOrder                      AS NUM_ORDRE_QUINZAINE,
                                        AL.AttendanceTime                       AS TPS_PRESENCE_EXPLOITATION,
                                        AL.BuildingPresence                     AS TPS_PRESENCE_BAT
                                    FROM 
                                        PV.AverageLivestock AS AL
                                        INNER JOIN PV.AnimalCategory AS AC ON (AL.DomainId = AC.DomainId AND AL.AnimalCategoryId = AC.Id)
								        INNER JOIN PV_System.AnimalCategoryKind AS ACK ON AC.AnimalCategoryKindId = ACK.Id
                                        INNER JOIN PV.FortnightMeadowPresence AS FMP ON (AL.DomainId = FMP.DomainId AND AL.Id = FMP.AverageLivestockId)
                                    WHERE
                                        AL.DomainId = @DomainId 
                                        AND
                                        AL.Id IN (Select Id FROM @AverageLivestockIds) 
                                    ORDER BY AL.Id ";

				using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlStatement))
				{
					dataAccessCommand.Parameters.Clear();
					dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// Livestock ids are sent as a table-valued parameter; an empty list yields no
					// rows, so the method returns an empty reader that still has the columns
					// above.
					dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AverageLivestockIds", filter.AverageLivestockIds));
					using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
					{
						// These hold the values of the livestock being grouped; Guid.Empty in
						// idAverageLivestock means no row has been read yet. The kind id is later
						// written as an invariant-culture string.
						Guid idAverageLivestock = Guid.Empty;
						Guid table1FarmId = Guid.Empty;
						Guid table1AnimalCategoryId = Guid.Empty;
						string nameAnimalCategory = string.Empty;
						int valueAnimalKindId = 0;
						string nameAnimalKindId = string.Empty;
						decimal table1AttendanceTime = 0;
						decimal table1BuildingPresence = 0;

						// Lecture du premier résultat
						bool nextResult = dataAccessReaderResult.Read();
						while (nextResult)
						{
							// Lecture du résultat
							Guid idLivestock = SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "ID_ANIMAUX");
							Guid farmID = SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "ID_EXPLOITATION_ANIMAUX");
							int animalKindID = (int) SqlQueryService.GetNullableIntFromDataReader(dataAccessReaderResult, "ID_FAMILLE_ANIMAUX");
							string animalKindName = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "NOM_FAMILLE_ANIMAUX");
							Guid animalCategoryId = SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "ID_CATEGORIE_ANIMAUX");
							string animalCategoryName = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "NOM_CATEGORIE_ANIMAUX");
							// Fortnight order is expected to be from 1 to 24; it indexes
							// arrayDuration after subtracting one, so any other value throws
							// IndexOutOfRangeException.
							short fortnightNum = SqlQueryService.GetSmallIntFromDataReader(dataAccessReaderResult, "NUM_ORDRE_QUINZAINE");
							decimal dailyDuration = SqlQueryService.GetDecimalFromDataReader(dataAccessReaderResult, "DUREE");
							decimal attendanceTime = SqlQueryService.GetDecimalFromDataReader(dataAccessReaderResult, "TPS_PRESENCE_EXPLOITATION");
							decimal buildingPresence = SqlQueryService.GetDecimalFromDataReader(dataAccessReaderResult, "TPS_PRESENCE_BAT");

							// This holds only for the very first row, while no livestock has been
							// seen yet. Later groups are seeded by the update made before the next
							// row is read.
							if (GuidHelper.IsNullOrEmpty(idAverageLivestock))
							{
								// Initialisation de la ligne de la dataTable
								idAverageLivestock = idLivestock;
								table1FarmId = farmID;
								table1AnimalCategoryId = animalCategoryId;
								nameAnimalCategory = animalCategoryName;
								valueAnimalKindId = animalKindID;
								nameAnimalKindId = animalKindName;
								table1AttendanceTime = attendanceTime;
								table1BuildingPresence = buildingPresence;

								totalDuration = 0;
								averageDuration = 0;

								// new decimal[24] starts as all zeros. Filling it with -1 here
								// stops the first livestock's missing fortnights from being
								// counted as filled with 0. Later livestock get the same -1 fill
								// from the reset after each group.
								for (int i = 0; i < 24; i++)
								{
									arrayDuration[i] = -1;
								}

								// Affectation de la valeur de l'animal au bon ordre de quinzaine
								// On retire 1 car l'index du tableau commence à 0
								arrayDuration[fortnightNum - 1] = dailyDuration;
							}

							// Mise à jour des valeurs "antérieures" avant de passer à l'itération suivante
							idAverageLivestock = idLivestock;
							table1FarmId = farmID;
							table1AnimalCategoryId = animalCategoryId;
							nameAnimalCategory = animalCategoryName;
							valueAnimalKindId = animalKindID;
							nameAnimalKindId = animalKindName;
							// This runs before the group check, so each fortnight is recorded in
							// the array of its own livestock before that livestock's row is written.
							arrayDuration[fortnightNum - 1] = dailyDuration;
							// Attendance and building times come from AverageLivestock, so they
							// repeat on every fortnight row of one livestock.
							table1BuildingPresence = buildingPresence;
							// Once this value is stored, the reader moves ahead one row. When
							// there is no row, or the next row belongs to another livestock, the
							// group ends and is evaluated. The short-circuit || keeps the id from
							// being read past the last row, and the next loop pass reads that same
							// row, so no row is skipped.
							table1AttendanceTime = attendanceTime;

							// On se déplace à la ligne suivante = résultat suivant            
							nextResult = dataAccessReaderResult.Read();
							// Si on a pas de résultat résultat suivant, ou si le résultat suivant est un nouvel animal contenu dans un enregistrement                                  
							if (!nextResult || !GuidHelper.IsEqual(idLivestock, SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "ID_ANIMAUX")))
							{
								// Calcul de
								// - la durée moyenne par jour et par animal
								foreach(var durationValue in arrayDuration)
								{
									// On ne prend pas en compte les valeurs avec moins 1, qui correspond aux quinzaines non renseignées
									if(durationValue >= 0)
									{
										// Une quinzaine renseignée compte pour un demi-mois
										totalDuration += 0.5M;
										// Zero passes the >= 0 test, so a fortnight recorded as 0
										// still adds half a month to the total but nothing to the
										// sum.
										averageDuration += durationValue;
									}       
								}
								// Dividing by 48 equals weighting each daily value by half a month
								// and dividing it by 24. Example: 24 fortnights of 12 give a total
								// of 12 and a sum of 288, so averageDuration becomes 6. The row is
								// written only if attendance time rounds to 12 and attendance
								// minus building presence rounds to 6; it then shows 6 outside and
								// 12 - 6 = 6 in building. Math.Round uses banker's rounding, so
								// 2.345 becomes 2.34.
								averageDuration /= 48;
                            
								// On reprend la formule des anciennes versions PV pour calculer l'attendance time
								if (Math.Round(averageDuration, 2) == Math.Round(table1AttendanceTime - table1BuildingPresence, 2) &&
									Math.Round(totalDuration, 2) == Math.Round(table1AttendanceTime, 2))
								{
									// Ajout des données dans la DataTable qui sera ajoutée en input du fichier XmlSlicer
									dtAverageLivestock.Rows.Add(
										table1FarmId.ToString(),
										valueAnimalKindId.ToString(CultureInfo.InvariantCulture),
										nameAnimalKindId,
										table1AnimalCategoryId.ToString(),
										nameAnimalCategory,
										arrayDuration[0],
										arrayDuration[1],
										arrayDuration[2],
										arrayDuration[3],
										arrayDuration[4],
										arrayDuration[5],
										arrayDuration[6],
										arrayDuration[7],
										arrayDuration[8],
										arrayDuration[9],
										arrayDuration[10],
										arrayDuration[11],
										arrayDuration[12],
										arrayDuration[13],
										arrayDuration[14],
										arrayDuration[15],
										arrayDuration[16],
										arrayDuration[17],
										arrayDuration[18],
										arrayDuration[19],
										arrayDuration[20],
										arrayDuration[21],
										arrayDuration[22],
										arrayDuration[23],
										totalDuration,
										Math.Round(averageDuration, 2),       // Temps moyen à l'extérieur
										Math.Round(totalDuration - averageDuration, 2)  // Temps moyen en bâtiment
										);
								}

								// Réinitialisation des données
								totalDuration = 0;
								// The reset runs whether or not a row was written, so each
								// livestock starts with totals at zero and every slot back at -1.
								averageDuration = 0;
								for (int i = 0; i < 24; i++)
								{
									arrayDuration[i] = -1;
								}
							}
						}
					}

					// validation databaseSession
					if (businessResult.IsSuccess)
					{
						// Completion is skipped when businessResult reports a failure.
						dataAccessSession.Complete();
					}
				}
			}

			// Tri personnalisé en attendant la gestion des OrderBy dans le XmlSlicer
			if(dtAverageLivestock.Rows.Count > 0)
				return dtAverageLivestock.AsEnumerable().OrderBy(result => result.Field<string>("NOM_FAMILLE_ANIMAUX")).ThenBy(result => result.Field<string>("NOM_CATEGORIE_ANIMAUX")).CopyToDataTable().CreateDataReader();

			// Reached only when there are no rows. CopyToDataTable throws
			// InvalidOperationException on an empty sequence, so the family-then-category sort
			// above is used only when rows exist.
			return dtAverageLivestock.CreateDataReader();
		}
		#endregion

		#region Bilan des effectifs en lisier

		/// <summary>
		/// Charger les engrais liés aux animaux
		/// </summary>
		/// <param name="filter">Filtre pour l'impression des effluents</param>
		/// <param name="orderBy">Représente le tri des données à retourner</param>
		/// <param name="connect">Connexion</param>
		/// <param name="businessResult">Conteneur de résultat businessResult [out]</param>
		/// <returns>Résultats de la requête</returns>
		public IDataReader LoadAverageLivestockEffluent(AverageLivestockEffluentPrintingFilter filter, string orderBy, Connect connect, Lanlavik.Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");

			Connect connection;
			string sqlStatement;
			SqlCommand queryCommand;
			SqlDataReader queryResult;
			List<Guid> fertilizerIds = null;
			// Stays null unless the filter names a non-empty livestock; the parameter below reads
			// .Value, so a livestock id is required.
			Guid? averageLivestockId = null;

			if (businessResult == null)
			{
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			if (filter.FertilizerIds != null)
			{
				fertilizerIds = filter.FertilizerIds;
			}

			if (!GuidHelper.IsNullOrEmpty(filter.AverageLivestock))
			{
				averageLivestockId = filter.AverageLivestock;
			}
			// The returned reader takes ownership of this connection: it is opened with
			// CloseConnection, so closing the reader closes the connection.
			connection = DalHelper.GetConnectLocal(connect);

			try
			{
				// Returns the effluent name and distribution of each fertilizer linked to the
				// livestock.
				sqlStatement =
					@"SELECT
								PV.Supply.Name                                  as NOM_EFFLUENT,
								PV.AverageLivestock_Fertilizer.Distribution     as REPARTITION
							FROM
								PV.AverageLivestock_Fertilizer
								INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.AverageLivestock_Fertilizer.DomainId AND PV.Supply.Id = PV.AverageLivestock_Fertilizer.FertilizerId)
							WHERE
								PV.AverageLivestock_Fertilizer.AverageLivestockId = @AverageLivestockId ";

				// With fertilizer ids, rows are limited to the current domain and those ids; with
				// a null or empty list, only links whose FertilizerId is NULL are returned.
				if (fertilizerIds != null && fertilizerIds.Count > 0)
				{
					sqlStatement +=
					@" AND (PV.AverageLivestock_Fertilizer.DomainId = @DomainId AND PV.AverageLivestock_Fertilizer.FertilizerId IN (SELECT Id FROM @FertilizerIds)) ";
				}
				else
				{
					sqlStatement +=
					@" AND PV.AverageLivestock_Fertilizer.FertilizerId IS NULL ";
				}

				// Seule une clause de tri composée de noms de colonnes est acceptée
				if (!string.IsNullOrEmpty(orderBy) && !Regex.IsMatch(orderBy, @"^[\w\s\.,\[\]]*$"))
				{
					throw new ArgumentException("Clause de tri invalide", "orderBy");
				}

				// orderBy is appended as given, so it must carry its own ORDER BY keyword. The
				// check above allows only word characters, spaces, dots, commas and brackets:
				// "ORDER BY NOM_EFFLUENT" passes, while a value with a quote, semicolon or
				// parenthesis is rejected. Null or empty adds nothing.
				sqlStatement += orderBy;

				queryCommand = connection.CreateSqlCommand(sqlStatement);

				queryCommand.Parameters.Clear();
				queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AverageLivestockId", averageLivestockId.Value));
				if (fertilizerIds != null && fertilizerIds.Count > 0)
				{
					queryCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", fertilizerIds));
				}

				// The reader is returned open, and the caller reads and closes it.
				queryResult = queryCommand.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (SqlException sqlExp)
			{
				// Analyze records the error in businessResult, then throw; rethrows the same
				// exception with its stack, so the caller gets both.
				new SqlDataExceptionHandler<object>().Analyze(sqlExp, businessResult);
				throw;
			}

			return queryResult;
		}

		#endregion

		#region Indicateurs de l'Exploitation

		/// <summary>
		/// Retourne les propriétés calculées de l'exploitation passée en paramètre
		/// </summary>
		/// <param name="filter">Filtre</param>
		/// <param name="connect">Connexion</param>
		/// <param name="businessResult">BusinessResult [out]</param>
		/// <returns>Résultats de la requête</returns>
		public IDataReader LoadDomainCalculatedProperties(DomainCalculatedPropertiesPrintingFilter filter, Connect connect, Lanlavik.Data.BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(filter, "filter");

			Connect connection;
			string sqlStatement;
			SqlDataReader queryResult;

			// Stays Guid.Empty when the filter has no harvest year, and that value is then passed
			// to the harvest-year queries.
			Guid harvestYearId = Guid.Empty;

			DataTable dtDomainCalculatedProperties;
			// Each figure keeps its default, 0 or an empty string, when its field is not
			// requested, and the result table still holds it.
			decimal totalPlotSurface = 0;
			int domainId = 0;
			string clientId = string.Empty;
			string domainName = string.Empty;
			int nbInsideUsers = 0;
			int nbOutsideUsers = 0;

			if (businessResult == null)
			{
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			if (filter.HarvestYearId.HasValue)
			{
				harvestYearId = filter.HarvestYearId.Value;
			}

			// GetDomain assigns businessResult through out, so SQL errors below are analysed into
			// the container it returns rather than the one passed in.
			var domainDescription = UserDirectoryManager.DirectoryService.GetDomain(SqlQueryService.GetCurrentDomainId(), out businessResult);

			// All queries share one local connection taken inside a transaction scope whose option
			// comes from connect; the finally block releases it.
			using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				connection = DalHelper.GetConnectLocal(connect);
				try
				{
					#region Calcul de la somme des surfaces des parcelles principales

					// A null UsedFields computes every field; otherwise only the listed column
					// names are computed.
					if (filter.UsedFields == null || filter.UsedFields.Contains("TOT_SURF_PARC_PRINC"))
					{
						// Sums the surfaces of plots of the inside kind for the harvest year in
						// the current domain; the single row it returns sets totalPlotSurface.
						sqlStatement =
							@" SELECT
										SUM(PV.Plot.Surface) AS TOT_SURF_PARC_PRINC
									 FROM
										PV.Plot
									 WHERE
										PV.Plot.HarvestYearId = @HarvestYearId
										AND
										PV.Plot.DomainId = @DomainId
										AND
										PV.Plot.PVPlotKindId = @PVPlotKindId ;";

						SqlCommand queryCommand = connection.CreateSqlCommand(sqlStatement);
						queryCommand.Parameters.Clear();
						queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
						queryCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKind.Inside));
						queryCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTrace", 0));

						// Each reader is closed before the next command runs on the shared
						// connection.
						queryResult = queryCommand.ExecuteReader();
						while (queryResult.Read())
						{
							totalPlotSurface = SqlQueryService.GetDecimalFromDataReader(queryResult, "TOT_SURF_PARC_PRINC");
						}
						queryResult.Close();
					}

					#endregion

					#region Nombre d'utilisateurs internes

					if (filter.UsedFields == null || filter.UsedFields.Contains("NBRE_UTILISATEURS_INTERNES"))
					{
						// Counts company labour entries whose third party is linked to a user.
						sqlStatement =
							@" SELECT
											COUNT(PV.CompanyLabor.CompanyLaborId) AS NBRE_UTILISATEURS_INTERNES
									 FROM 
											PV.CompanyLabor
											INNER JOIN PV.Third ON (PV.Third.Id = PV.CompanyLabor.CompanyLaborId AND PV.Third.DomainId = PV.CompanyLabor.DomainId)
									 WHERE
											PV.CompanyLabor.DomainId = @DomainId
											AND
											PV.Third.UserId IS NOT NULL ;";

						SqlCommand queryCommand = connection.CreateSqlCommand(sqlStatement);

						queryCommand.Parameters.Clear();
						queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

						queryResult = queryCommand.ExecuteReader();
						while (queryResult.Read())
						{
							nbInsideUsers = SqlQueryService.GetIntFromDataReader(queryResult, "NBRE_UTILISATEURS_INTERNES");
						}
						queryResult.Close();
					}

					#endregion

					#region Nombre d'utilisateurs externes

					if (filter.UsedFields == null || filter.UsedFields.Contains("NBRE_UTILISATEURS_EXTERNES"))
					{
						// The inner query keeps the distinct labour ids of the domain that reach a
						// plot of the harvest year through farm group and farm, have a user, and
						// hold a role of the Farm kind. The outer COUNT(*) then counts every
						// FarmLabor row whose id is in that set.
						sqlStatement = @"
									SELECT COUNT(*) AS NBRE_UTILISATEURS_EXTERNES
									FROM PV.FarmLabor
									WHERE PV.FarmLabor.FarmLaborId IN 

									(SELECT DISTINCT
										PV.FarmLabor.FarmLaborId
									 FROM 
										PV.FarmLabor
										INNER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId AND PV.FarmGroup.DomainId = PV.FarmLabor.DomainId)
										INNER JOIN PV.Farm ON (PV.Farm.FarmGroupId = PV.FarmGroup.Id AND PV.Farm.DomainId = PV.FarmGroup.DomainId)
										INNER JOIN PV.Plot ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Plot.DomainId = PV.Farm.DomainId)
										INNER JOIN PV.Third ON (PV.Third.Id = PV.FarmLabor.FarmLaborId AND PV.Third.DomainId = PV.FarmLabor.DomainId)
										INNER JOIN PV.UserRole_Third ON (PV.UserRole_Third.ThirdId = PV.Third.Id AND PV.UserRole_Third.DomainId = PV.Third.DomainId)
										INNER JOIN PV.UserRole ON (PV.UserRole.Id = PV.UserRole_Third.UserRoleId AND PV.UserRole.DomainId = PV.UserRole_Third.DomainId)
									 WHERE
										PV.FarmLabor.DomainId = @DomainId
										AND 
										PV.Third.UserId IS NOT NULL
										AND
										PV.UserRole.UserRoleKindCode = @UserRoleKindCode
										AND
										PV.Plot.HarvestYearId = @HarvestYearId); ";

						SqlCommand queryCommand = connection.CreateSqlCommand(sqlStatement);

						queryCommand.Parameters.Clear();
						queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
						// The role kind code is the data value EnumHelper maps to
						// UserRoleKinds.Farm.
						queryCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@UserRoleKindCode", EnumHelper.GetDataValue(UserRoleKinds.Farm), false));

						queryResult = queryCommand.ExecuteReader();
						while (queryResult.Read())
						{
							nbOutsideUsers = SqlQueryService.GetIntFromDataReader(queryResult, "NBRE_UTILISATEURS_EXTERNES");
						}
						queryResult.Close();
					}

					#endregion

					#region IDT_DOMAINE, IDT_CLIENT, NOM_DOMAINE

					// These three fields come from the directory entry and the licence, not from
					// SQL, and they keep their defaults when GetDomain returned null.
					if (filter.UsedFields == null || filter.UsedFields.Contains("IDT_DOMAINE"))
						if (domainDescription != null)
						{
							domainId = domainDescription.Id;
						}

					if (filter.UsedFields == null || filter.UsedFields.Contains("IDT_CLIENT"))
						if (domainDescription != null)
						{
							// The client id comes from the licence installed in the current
							// service context, but it is only read when a domain description was
							// found.
							clientId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.ClientId;
						}

					if (filter.UsedFields == null || filter.UsedFields.Contains("NOM_DOMAINE"))
						if (domainDescription != null)
						{
							domainName = domainDescription.Name;
						}

					#endregion
				}
				catch (SqlException sqlExp)
				{
					new SqlDataExceptionHandler<object>().Analyze(sqlExp, businessResult);
					throw;
				}
				finally
				{
					// Runs on success and on failure, so the local connection is handed back even
					// when a SqlException is rethrown.
					DalHelper.DisposeConnectLocal(connection, connect);
				}
			}

			// Construction du jeu de données
			dtDomainCalculatedProperties = new DataTable() { Locale = CultureInfo.CurrentCulture };
			// Rows.Add below fills columns by position, so its values follow this column order,
			// with NBRE_UTILISATEURS_EXTERNES last.
			dtDomainCalculatedProperties.Columns.Add("TOT_SURF_PARC_PRINC", typeof(decimal));
			dtDomainCalculatedProperties.Columns.Add("NBRE_UTILISATEURS_INTERNES", typeof(int));
			dtDomainCalculatedProperties.Columns.Add("IDT_DOMAINE", typeof(int));
			dtDomainCalculatedProperties.Columns.Add("IDT_CLIENT", typeof(string));
			dtDomainCalculatedProperties.Columns.Add("NOM_DOMAINE", typeof(string));
			dtDomainCalculatedProperties.Columns.Add("NBRE_UTILISATEURS_EXTERNES", typeof(int));
			dtDomainCalculatedProperties.Rows.Add(
				totalPlotSurface,
				nbInsideUsers,
				domainId,
				clientId,
				domainName,
				nbOutsideUsers);

			// The returned reader always yields exactly one row.
			return dtDomainCalculatedProperties.CreateDataReader();
		}

		#endregion
	}
}
