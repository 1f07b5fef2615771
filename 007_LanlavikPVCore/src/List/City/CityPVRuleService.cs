/*
 * Checks and assigns city codes against the City table of the current domain. CheckUnicity looks
 * for another city with the same code under the same country, reached through the level-2 region,
 * level-1 region and country rows of the Lanlavik domain. On a clash it records an error carrying
 * the code and the country's name. SetUnicity merges every stored code with the codes of the given
 * collection and hands that list to CommonRule.FindAvailableName, which sets the new code. Both
 * methods open their own connection.
 */
namespace Lanlavik.PV.Core.List.City
{
	using Lanlavik.Data;
	using Lanlavik.Data.Internal;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.DalTools;
	using Lanlavik.PV.Common.List.City;
	using Microsoft.Data.SqlClient;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Transactions;

	/// <summary>
	/// CityPVRuleService Class.
	/// </summary>
	public class CityPVRuleService
	{
		private SyncCityPVRuleService _syncCityPVRuleService;
		/// <summary>
		/// Created on first read and reused for the life of this service instance.
		/// </summary>
		public SyncCityPVRuleService SyncCityPVRuleService
		{
			get
			{
				if (_syncCityPVRuleService == null)
				{
					_syncCityPVRuleService = new SyncCityPVRuleService();
				}
				return _syncCityPVRuleService;
			}
		}

		/// <summary>
		/// Contrôle d’unicité du code au moment de la saisie manuelle.
		/// Unicité du code et du catalogue Pays  
		/// </summary>
		/// <param name="city">Entité mise à jour</param>
		/// <param name="businessResult">Résultat associé aux violations de règles</param>
		public void CheckUnicity(CityPV city, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(city, "city");

			// With no result supplied, a fresh one is used so the steps below always have
			// somewhere to write violations.
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// RequiresNew runs these reads in their own transaction, apart from any transaction
			// the caller has open.
			using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
				using (Progiciel.Data.Connect cnx = new Progiciel.Data.Connect())
				{
					try
					{
						cnx.Open();
						//Contrôle de l'unicité du code
						string queryUnicity = @"IF EXISTS (SELECT PV.City.Code
                                                                FROM PV.City
                                                                INNER JOIN PV.RegionLevel2 ON PV.RegionLevel2.LocationId = PV.City.RegionLevel2LocationId
                                                                INNER JOIN PV_System.RegionLevel1 ON PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId
                                                                INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId
                                                                WHERE PV.City.Code = @Code
                                                                AND PV_System.Country.Code = @CountryCode 
                                                                AND PV.City.DomainId = @DomainId
                                                                AND PV.RegionLevel2.DomainId = @LanlavikDomainId
                                                                AND PV_System.RegionLevel1.DomainId = @LanlavikDomainId
                                                                AND PV_System.Country.DomainId = @LanlavikDomainId
                                                                AND PV.City.Id <> @Id)
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";
						// Excluding the city's own Id means an edited city is not matched against
						// its stored row. The query always returns a single 1 or 0.
						using (SqlCommand command = cnx.CreateSqlCommand(queryUnicity))
						{
							command.Parameters.Clear();
							// The city rows are filtered by the current domain, while the region
							// and country rows are filtered by the Lanlavik domain.
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", city.Id));
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
							command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", city.Code, false));
							command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", city.CountryCode, false));
							//si le résultat de la requête est supérieur à 0 cela signifie
							//que le code saisi n'est pas unique
							if ((int)command.ExecuteScalar() > 0)
							{
								// Runs only on a clash, to get the country name shown in the
								// message. The name column comes from
								// SqlQueryService.GetResourceString.
								string queryCountryName = @" SELECT " + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "Name") + @"  FROM PV.Location
                                                                INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV.Location.Id
                                                                WHERE PV_System.Country.Code = @CountryCode
                                                                AND PV.Location.DomainId = @LanlavikDomainId
                                                                AND PV_System.Country.DomainId = @LanlavikDomainId;";
								using (SqlCommand commandCountryName = cnx.CreateSqlCommand(queryCountryName))
								{
									commandCountryName.Parameters.Clear();
									commandCountryName.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
									commandCountryName.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", city.CountryCode, false));
									// If no country row matches, ExecuteScalar returns null and
									// the cast gives a null name.
									string countryName = (string)commandCountryName.ExecuteScalar();
									// On ajoute une violation
									string[] values = { city.Code, countryName };
									// The code and the country name are passed as the message
									// values, in that order.
									businessResult.EntitiesRef[city].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.City.Message.CityPVCodeUnicity", values);
								}
							}
						}
					}
					catch
					{
						// Any exception from opening the connection or from either query becomes
						// an error on Code. It uses a different error kind and message key, and
						// only the code as its value.
						businessResult.EntitiesRef[city].PropertiesRef["Code"].Violations.Add(BusinessErrorKinds.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.City.Message.CityPVNameUnicity", city.Code);
					}
				}

				// HasViolations looks at the whole result, including violations recorded before
				// this call, so any of them also stops Complete.
				if (!businessResult.HasViolations())
				{
					transaction.Complete();
				}
			}
		}

		/// <summary>
		/// Attribution d'un code
		/// </summary>
		/// <param name="city">Ville en cours d'insertion</param>
		/// <param name="cities">Collection des villes</param>
		public void SetUnicity(CityPV city, CityPVCollection cities)
		{
			string query = string.Empty;
			List<string> codes = new List<string>();

			using (Progiciel.Data.Connect cnx = new Progiciel.Data.Connect())
			{
				cnx.Open();

				// Initialisation d'une list avec tous les codes de la base de données et la collection en argument
				// Afin d'eviter de croiser deux fois la collection
				query = @"SELECT PV.City.Code FROM PV.City WHERE PV.City.DomainId = @DomainId ";
				using (SqlCommand commandUnicity = cnx.CreateSqlCommand(query))
				{
					commandUnicity.Parameters.Clear();
					commandUnicity.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					using (SqlDataReader citiesReader = commandUnicity.ExecuteReader())
					{
						while (citiesReader.Read())
						{
							codes.Add(SqlQueryService.GetStringFromDataReader(citiesReader, "Code"));
						}
					}
				}
			}

			// On ajoute les codes de la collection
			codes.AddRange(cities.Select(item => item.Code).Except(codes));

			// The connection is closed by this point. The city's current code is the starting
			// point, and the returned code replaces it.
			city.Code = new CommonRule().FindAvailableName(city.Code, codes);
		}
	}
}
