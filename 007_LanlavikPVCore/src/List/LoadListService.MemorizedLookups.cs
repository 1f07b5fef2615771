/*
 * Loads small reference lists (transport kinds, supply entry kinds, farming kinds, document kinds,
 * reports) from SQL and wraps each list in a BusinessResult. It also has per-id getters that first
 * check a dictionary owned by the caller and, on a miss, load that one item through the service's
 * other loaders, then store it for later calls. Two data access styles appear. One opens a
 * Progiciel.Data.Connect, runs a SqlCommand and turns a SqlException into a failed result. The
 * other uses a DataAccessSession and calls Complete only when the merged result is still
 * successful.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Right;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List
{
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        #region Méthodes Internes

        /// <summary>
        /// Returns the crop from memorizedCrops when present; otherwise loads just this id with its
        /// VAT information and stores it, so repeated calls with the same id and dictionary query
        /// the database once.
        /// </summary>
        public LookupCrop GetCrop(Guid cropId, Dictionary<Guid, LookupCrop> memorizedCrops, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(cropId, nameof(cropId));
            ParameterHelper.CheckNullParameter(memorizedCrops, nameof(memorizedCrops));

            // A key stored with a null value counts as a miss here, and the Add below would then
            // throw on the existing key, so the dictionary must never hold null values.
            memorizedCrops.TryGetValue(cropId, out LookupCrop result);
            if (result == null)
            {
                // The businessResult parameter is reassigned by this out argument, so the success
                // check below reads the load's own result, not the value the caller passed in.
                LookupCropCollection lookupCropCollection = LoadCrops(new LookupCropFilter
                {
                    LoadingLevel = LoadingLevel.LOADING_CROP_WITH_INFORMATIONS,
                    IdsToLoad = new HashSet<Guid>() { cropId },
                    CropInfoLevels = CropInfoLevels.LOAD_VATINFO,
                    DataKinds = DataKinds.COMPUTED | DataKinds.LOCAL
                }, connect, out businessResult);

                // Only a successful, non-empty load is cached, so a failed or empty load returns
                // null and the next call with the same id tries the database again.
                if (businessResult.IsSuccess && lookupCropCollection.Any())
                {
                    result = lookupCropCollection.First();
                    memorizedCrops.Add(cropId, result);
                }
            }

            // Null when the id is neither cached nor found.
            return result;
        }        

        /// <summary>
        /// Same cache-then-load pattern as GetCrop, but no connection is passed, so LoadTargets is
        /// called without one.
        /// </summary>
        public LookupTarget GetTarget(Guid targetId, Dictionary<Guid, LookupTarget> memorizedTargets, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(targetId, nameof(targetId));
            ParameterHelper.CheckNullParameter(memorizedTargets, nameof(memorizedTargets));

            memorizedTargets.TryGetValue(targetId, out LookupTarget result);
            if (result == null)
            {
                LookupTargetCollection lookupTargetCollection = LoadTargets(new LookupTargetFilter
                {
                    LoadingLevel = LoadingLevel.LOADING_TARGET_WITH_INFORMATIONS,
                    IdsToLoad = new HashSet<Guid>() { targetId },
                    DataKinds = DataKinds.COMPUTED | DataKinds.LOCAL
                }, out businessResult);

                // As for crops, only a successful non-empty load is stored, so a missing target is
                // looked up again on every call.
                if (businessResult.IsSuccess && lookupTargetCollection.Any())
                {
                    result = lookupTargetCollection.First();
                    memorizedTargets.Add(targetId, result);
                }
            }

            return result;
        }        

        /// <summary>
        /// Keyed by an int id rather than a Guid; on a miss it loads the species at the complete
        /// loading level and caches the first row returned.
        /// </summary>
        public LookupBotanicalSpecies GetBotanicalSpecies(int botanicalSpeciesId, Dictionary<int, LookupBotanicalSpecies> memorizedBotanicalSpecies, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(botanicalSpeciesId, nameof(botanicalSpeciesId));
            ParameterHelper.CheckNullParameter(memorizedBotanicalSpecies, nameof(memorizedBotanicalSpecies));

            memorizedBotanicalSpecies.TryGetValue(botanicalSpeciesId, out LookupBotanicalSpecies result);
            if (result == null)
            {
                LookupBotanicalSpeciesFilter parameters = new LookupBotanicalSpeciesFilter
                {
                    IdsToLoad = new HashSet<int>() { botanicalSpeciesId },
                    LoadingLevel = LoadingLevel.LOADING_BOTANICAL_SPECIES_COMPLET,
                };

                // The out argument replaces the local businessResult, which the success check
                // below then reads.
                LookupBotanicalSpeciesCollection botanicalSpeciesCollection = LoadBotanicalSpecies(parameters, out businessResult);

                if (businessResult.IsSuccess && botanicalSpeciesCollection.Any())
                {
                    result = botanicalSpeciesCollection.First();
                    memorizedBotanicalSpecies.Add(botanicalSpeciesId, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Obtenir la campagne par son Id
        /// </summary>
        /// <param name="harvestYearId">Id de la campagne</param>
        /// <param name="memorizedHarvestYears">Dictionnaire des campagnes déjà chargées en mémoire</param>
        /// <param name="connect">Connexion à la BDD</param>
        /// <param name="businessResult">Résultat du service</param>
        /// <returns>La campagne au format LookupHarvestYear</returns>
        public static LookupHarvestYear GetHarvestYear(Guid harvestYearId, Dictionary<Guid, LookupHarvestYear> memorizedHarvestYears, ConnectBase connect, BusinessResult businessResult)
        {
            // Entries cached here were loaded with LOADING_LIGHT, so a dictionary shared with code
            // that expects a fuller harvest year would hand back the light version.
            ParameterHelper.CheckNullParameter(harvestYearId, nameof(harvestYearId));
            ParameterHelper.CheckNullParameter(memorizedHarvestYears, nameof(memorizedHarvestYears));

            memorizedHarvestYears.TryGetValue(harvestYearId, out LookupHarvestYear result);
            if (result == null)
            {
                LookupHarvestYearCollection harvestYearCollection = LoadHarvestYears(new LookupHarvestYearFilter
                {
                    IdsToLoad = new HashSet<Guid>() { harvestYearId },
                    LoadingLevel = LoadingLevel.LOADING_LIGHT
                }, connect, out businessResult);

                // A failed or empty load leaves the dictionary untouched and returns null.
                if (businessResult.IsSuccess && harvestYearCollection.Any())
                {
                    result = harvestYearCollection.First();
                    memorizedHarvestYears.Add(harvestYearId, result);
                }
            }

            return result;
        }

        #endregion Méthodes Internes
              
        #region Transport Kind
     
        /// <summary>
        /// Chargement de la liste des modes de transports
        /// </summary>
        /// <returns>La collection des modes de transport</returns>
        public BusinessResult<IEnumerable<LookupTransportKind>> LoadTransportKinds(LookupTransportKindFilter parameters)
        {
            // Stays null when the query fails, so the early return below leaves Value unset.
            LookupTransportKindCollection result = null;
            BusinessResult<IEnumerable<LookupTransportKind>> returnBusinessResult = new BusinessResult<IEnumerable<LookupTransportKind>>();
            LookupTransportKind lookupTransportKind;
            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();

                // The verbatim string ends with a newline and tabs, so the AND clause appended
                // below still follows the WHERE with whitespace between them.
                string query = @"SELECT  
																							"+SqlQueryService.GetResourceString("PV_System.TransportKind.NameResourceId", "Name")+@",                                                   
																							PV_SYSTEM.TransportKind.Id as Id                                    
																					FROM  PV_SYSTEM.TransportKind
																					WHERE PV_SYSTEM.TransportKind.DomainId = @LanlavikDomainId 
																				  ";
                // With a null filter, or any other loading level, every transport kind of the
                // domain is returned.
                if  (parameters != null && parameters.LoadingLevel == LoadingLevel.LOADING_FILTERED_BY_KEY)
                {
                    query += "AND PV_System.TransportKind.Id in (@Ids);";
                }

				try
				{
					using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // The condition must match the one that appended the @Ids clause.
                        // CreateIntListParameter is given the query with that placeholder and
                        // SelectedKeys, and its return value replaces the command text.
                        if (parameters != null && parameters.LoadingLevel == LoadingLevel.LOADING_FILTERED_BY_KEY)
                        {
                            command.CommandText = SqlQueryService.CreateIntListParameter(query, "@Ids", parameters.SelectedKeys);
                        }

                        using (SqlDataReader reader = command.ExecuteReader())
						{
							// Created only once the reader is open, so a successful query with no
							// rows yields an empty collection rather than null.
							result = new LookupTransportKindCollection();

							while (reader.Read())
							{
								lookupTransportKind = new LookupTransportKind();
								lookupTransportKind.Label = SqlQueryService.GetStringFromDataReader(reader, "Name");
								lookupTransportKind.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
								result.Add(lookupTransportKind);
							}
						}
					}
				}
				catch (Microsoft.Data.SqlClient.SqlException sqlException)
				{
					// The SqlException is analysed into returnBusinessResult and the method
					// returns with no Value. Exceptions of any other type are not caught here.
					new SqlDataExceptionHandlerCrop().Analyze(sqlException, returnBusinessResult);
					return returnBusinessResult;
				}
            }

            // Reached only on success; Value is then the collection filled above, possibly empty.
            returnBusinessResult.Value = result;
            return returnBusinessResult;
        }
        #endregion Transport Kind

        #region SupplyInvoiceKind

        /// <summary>
        /// Chargement de la liste des types d'entrée de facture fournisseur
        /// </summary>
        /// <param name="lookupSupplyInvoiceKindFilter">Filtre de la recherche à effectuer</param>
        /// <returns>La collection des types d'entrée de facture fournisseur</returns>
        public BusinessResult<LookupSupplyInvoiceKindCollection> LoadSupplyInvoiceKinds(LookupSupplyInvoiceKindFilter lookupSupplyInvoiceKindFilter)
        {
            // The filter must be non-null even though the query below does not read any of its
            // members.
            ParameterHelper.CheckNullParameter(lookupSupplyInvoiceKindFilter, nameof(lookupSupplyInvoiceKindFilter));

            BusinessResult<LookupSupplyInvoiceKindCollection> businessResult = new BusinessResult<LookupSupplyInvoiceKindCollection>();
            LookupSupplyInvoiceKindCollection lookupSupplyInvoiceKindCollectionResult = null;
            LookupSupplyInvoiceKind lookupSupplyInvoiceKind;

            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();

                // Only the two entry kinds with ids 1 and 2 are selected. The ids are formatted
                // with the invariant culture so the SQL text does not depend on the current thread
                // culture.
                string query = @"SELECT  
																							" + SqlQueryService.GetResourceString("PV_System.SupplyEntryKind.NameResourceId", "Name") + @",                                                   
																							PV_System.SupplyEntryKind.Id as Id                                    
																					FROM  PV_System.SupplyEntryKind
																					WHERE PV_System.SupplyEntryKind.DomainId = @LanlavikDomainId
																						AND PV_System.SupplyEntryKind.Id in (" + 1.ToString(CultureInfo.InvariantCulture) + @", "
                                                                                                + 2.ToString(CultureInfo.InvariantCulture) + ")";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // As for transport kinds, a query with no rows gives an empty
                            // collection.
                            lookupSupplyInvoiceKindCollectionResult = new LookupSupplyInvoiceKindCollection();

                            while (reader.Read())
                            {
                                lookupSupplyInvoiceKind = new LookupSupplyInvoiceKind();
                                lookupSupplyInvoiceKind.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                lookupSupplyInvoiceKind.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");

                                lookupSupplyInvoiceKindCollectionResult.Add(lookupSupplyInvoiceKind);
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlException)
                {
                    // On a SQL error the handler fills businessResult and the method returns
                    // without setting Value.
                    new SqlDataExceptionHandler<LookupSupplyInvoiceKind>().Analyze(sqlException, businessResult);
                    return businessResult;
                }   
            }
            
            businessResult.Value = lookupSupplyInvoiceKindCollectionResult;
            return businessResult;
        }

        #endregion SupplyInvoiceKind        

        #region Farming

        /// <summary>
        /// Chargement de la liste des types de culture d'une parcelle PV
        /// </summary>
        /// <param name="lookupFarmingFilter">Filtre de la recherche à effectuer</param>
        /// <returns>La collection des types de culture</returns>
        public BusinessResult<LookupFarmingKindCollection> LoadFarmings(LookupFarmingKindFilter lookupFarmingFilter)
        {
            ParameterHelper.CheckNullParameter(lookupFarmingFilter, nameof(lookupFarmingFilter));

            BusinessResult<LookupFarmingKindCollection> businessResult = new BusinessResult<LookupFarmingKindCollection>();
            LookupFarmingKindCollection lookupFarmingCollectionResult = null;
            LookupFarmingKind lookupFarmingKind;

            using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
            {
                connect.Open();

                // @DomainId filters the aspect link by the current domain, and @LanlavikDomainId
                // filters the system farming kinds. Because of the INNER JOIN, a kind with no
                // aspect in the current domain is left out, and a kind with several aspects
                // appears once per aspect. Rows are ordered by the localized name.
                string query = @"SELECT  PV_System.FarmingKind.Id, "
                                           + SqlQueryService.GetResourceString("PV_System.FarmingKind.NameResourceId", "Name") + @",
                                            PV.FarmingKind_Aspect.AspectId                                           
															FROM PV_System.FarmingKind
															INNER JOIN PV.FarmingKind_Aspect ON PV.FarmingKind_Aspect.FarmingKindId = PV_System.FarmingKind.Id AND (PV.FarmingKind_Aspect.DomainId = @DomainId)
															WHERE PV_System.FarmingKind.DomainId = @LanlavikDomainId 
															ORDER BY Name";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // Two parameters are needed: @DomainId for the aspect link through
                        // CreateDomainIdParameter, and @LanlavikDomainId for the system kinds.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            lookupFarmingCollectionResult = new LookupFarmingKindCollection();

                            while (reader.Read())
                            {
                                // The Id column is cast straight to the FarmingKind enum. The
                                // Aspect object carries only the AspectId read from the link
                                // table.
                                lookupFarmingKind = new LookupFarmingKind()
                                {
                                    Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                    FarmingKind = (FarmingKind)SqlQueryService.GetIntFromDataReader(reader, "Id"),
                                    Aspect = new Aspect() { Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId") }
                                };

                                lookupFarmingCollectionResult.Add(lookupFarmingKind);
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException sqlException)
                {
                    // On failure the analysed error is returned with no Value.
                    new SqlDataExceptionHandler<LookupSupplyInvoiceKind>().Analyze(sqlException, businessResult);
                    return businessResult;
                }
            }

            businessResult.Value = lookupFarmingCollectionResult;
            return businessResult;
        }

        #endregion Farming

        #region Document Kind

        /// <summary>
        /// Chargement de la liste des documents d'impression disponibles dans la base
        /// </summary>        
        /// <returns>La collection de type document</returns>
        public BusinessResult<LookupDocumentKindCollection> LoadDocumentKinds()
        {
            LookupDocumentKindCollection lookupDocumentCollectionResult = null;
            LookupDocumentKind lookupDocumentKind;

            BusinessResult<LookupDocumentKindCollection> businessResult = new BusinessResult<LookupDocumentKindCollection>();

            // Unlike the methods above, this one goes through a DataAccessSession built around
            // businessResult. Complete is called further down only when businessResult is still
            // successful.
            using (DataAccessSession<SqlDataExceptionHandler<LookupDocumentKindCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupDocumentKindCollection>>(businessResult))
            {
                string query = @"  SELECT  PV_System.DocumentKind.Id,
															" + SqlQueryService.GetResourceStringFromTarget("PV_System.DocumentKind.NameResourceId", "Name") + @" 
															FROM PV_System.DocumentKind
															WHERE PV_System.DocumentKind.DomainId = @DomainId";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The @DomainId parameter is given the Lanlavik domain from PVContextService,
                    // not the current domain. The outcome of that lookup is merged into
                    // businessResult before the query runs.
                    command.SetParam("@DomainId", PVContextService.GetLanlavikDomain(out BusinessResult resultGetCurrentLanlavikDomainId));
                    businessResult.Merge(resultGetCurrentLanlavikDomainId);

                    // If the domain lookup failed, the reader never runs and the collection stays
                    // null.
                    if (businessResult.IsSuccess)
                    {
                        using (DataAccessReaderResult readerResult = command.ExecuteReader())
                        {
                            lookupDocumentCollectionResult = new LookupDocumentKindCollection();

                            while (readerResult.Read())
                            {
                                lookupDocumentKind = new LookupDocumentKind();
                                lookupDocumentKind.DocumentKindId = readerResult.GetValue<int>("Id");
                                lookupDocumentKind.Name = readerResult.GetStringValue("Name");

                                lookupDocumentCollectionResult.Add(lookupDocumentKind);
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    // Reached only when the domain lookup and the read both succeeded.
                    session.Complete();
                }
            }

            // Value is null when the domain lookup failed, and an empty collection when no
            // document kind matched.
            businessResult.Value = lookupDocumentCollectionResult;
            return businessResult;
        }

        #endregion Document Kind        

        #region Reports
        
        /// <summary>
        /// Charge tous les reports disponibles
        /// </summary>
        /// <returns>Liste de report standards ou personnalisé</returns>
        public BusinessResult<LookupReportCollection> LoadReports()
        {
            LookupReportCollection lookupReportCollectionResult = null;
            LookupReport lookupReport;
            BusinessResult<LookupReportCollection> businessResult = new BusinessResult<LookupReportCollection>();

            using (DataAccessSession<SqlDataExceptionHandler<LookupReportCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupReportCollection>>(businessResult))
            {
                // Returns reports of both the current domain and the Lanlavik domain. NameResource
                // is the localized name, and Name is kept as a fallback.
                string query = @"SELECT
													PV.Report.Id,
													" + SqlQueryService.GetResourceStringFromTarget("PV.Report.NameResourceId", "NameResource") + @",   
													PV.Report.Name,
													PV.Report.VersionId,
													PV.Report.DomainId,
													PV.Report.ComputedRightId
												FROM
													PV.Report
												WHERE
													PV.Report.DomainId = @DomainId
													OR
													PV.Report.DomainId = @LanlavikDomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The current domain comes from SqlQueryService, while the Lanlavik domain
                    // below comes from PVContextService.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    command.SetParam("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out BusinessResult resultGetCurrentLanlavikDomainId));
                    businessResult.Merge(resultGetCurrentLanlavikDomainId);

                    // Unlike LoadDocumentKinds, the reader runs even if the merged domain lookup
                    // failed. A failure there still stops Complete and the rights filter below.
                    using (DataAccessReaderResult readerResult = command.ExecuteReader())
                    {
                        lookupReportCollectionResult = new LookupReportCollection();

                        while (readerResult.Read())
                        {
                            lookupReport = new LookupReport();
                            lookupReport.Id = readerResult.GetGuidValue("Id");
                            lookupReport.Name = readerResult.GetStringValue("NameResource");
                            // A report with no localized name falls back to its raw Name column.
                            if (lookupReport.Name.IsNullOrEmpty())
                            {
                                lookupReport.Name = readerResult.GetStringValue("Name");
                            }
                            lookupReport.Version = readerResult.GetStringValue("VersionId");
                            // The row's DomainId is compared with the Lanlavik domain, fetched
                            // again for each row. For example, with a Lanlavik domain of 1, a row
                            // with DomainId 1 is STANDARD and a row with DomainId 42 is
                            // CUSTOMIZED.
                            if (readerResult.GetValue<int>("DomainId") == PVContextService.GetLanlavikDomain(out BusinessResult resultLanlavikDomain))
                            {
                                lookupReport.PrintingDataKind = PrintingDataKind.STANDARD;
                            }
                            else
                            {
                                lookupReport.PrintingDataKind = PrintingDataKind.CUSTOMIZED;
                            }
                            // Nullable: a report may have no computed right, and its null id is
                            // then passed to the rights check like any other.
                            lookupReport.ComputedRightId = readerResult.GetNullableValue<int>("ComputedRightId");

                            lookupReportCollectionResult.Add(lookupReport);
                        }
                    }

                    // Filtre des reports sur les droits d'accès
                    if (lookupReportCollectionResult.Any())
                    {
                        // One entry per report, nulls and duplicates included, in report order.
                        List<int?> reportComputedRightId = lookupReportCollectionResult.Select(item => item.ComputedRightId).ToList();

                        // The rights service gets the connection of the current session, cast with
                        // as to Progiciel.Data.Connect.
                        BusinessResult<List<int?>> loadReportComputedRightIdsBusinessResult = new RightRuleService().GetAuthorizedComputedRights(reportComputedRightId, session.Connection as Progiciel.Data.Connect);
                        businessResult.Merge(loadReportComputedRightIdsBusinessResult);

                        // The filter is applied only if the service returned a list. A null list
                        // keeps every report, unfiltered, and an empty list removes them all.
                        if (businessResult.IsSuccess && loadReportComputedRightIdsBusinessResult.Value != null)
                        {
                            // Keeps a report only when its ComputedRightId is in the authorized
                            // list. For example, reports with rights 5, 7 and null and an
                            // authorized list of [5] leave only the report with right 5, and a
                            // null-right report stays only if the list contains null.
                            lookupReportCollectionResult.RemoveAll(item => !loadReportComputedRightIdsBusinessResult.Value.Contains(item.ComputedRightId));
                        }
                    }
                }

                // Complete is skipped when the domain lookup or the rights check failed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The collection is returned even when businessResult is not successful. In that case
            // it may be unfiltered by rights.
            businessResult.Value = lookupReportCollectionResult;
            return businessResult;
        }
        #endregion Reports
    }
}
