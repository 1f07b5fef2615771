using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using System.Linq;
using System;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels;
using System.Transactions;
using System.Text;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        #region Public methods
        #region DestructionModesRecognition
        #region DestructionModesRecognitionOrtho
        /// <summary>
        /// Méthode permettant de trouver le type de destruction via l'ortho donnée
        /// </summary>
        /// <param name="datas">Les données du fichier EDI</param>
        /// <param name="keys">Les données cohérante à récupérer</param>
        /// <param name="businessResult">Le code resultat</param>
        /// <returns>La liste des types de destruction reconnu</returns>
        /// <acitivy TermsUsed>
        ///   <term key="VAR_RECOGNITION_DESTRUCTIONMODE_ORTHO">Récupération du type de destruction via l'ortho donnée</term>
        /// </acitivy>
        public List<DestructionModeRecognition> DestructionModesRecognitionOrtho(List<DestructionModeRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // The result is returned empty unless a caller fills it. No path in this method
            // records an error.
            businessResult = new BusinessResult();   // Création du codeRésultat
            int businessId = 0;

            #region Construction des requetes

            // Récupérer le type de mode de destruction via son nom
            string destructionModeByName = @"  SELECT Id 
                        FROM PV_System.DestructionMode 
                        WHERE PV_System.DestructionMode.DomainId = @DomainId
                        AND @inputValue = " + SqlQueryService.GetFilterResourceString("NameResourceId");
            #endregion
            int rowCount;
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                #region Recognition
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    using (SqlCommand command = connect.CreateSqlCommand(destructionModeByName))
                    {
                        // la reconnaissance se fait dans l'ordre des associations decroissantes
                        foreach (var entityReco in datas)
                        {
                            //si la reco est déja faite on skip car on privilégie la clé la plus puissante
                            if (entityReco.State == RecognitionState.Founded)
                                continue;
                            // One command is reused for every record, so its parameters are
                            // cleared and rebuilt each time to avoid duplicate parameter names.
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue",entityReco.Name));

                            // Compte pour mesurer le résultat renvoyé par la requête
                            rowCount = 0;

                            // Reading stops at the second row. One row gives Founded; two or more
                            // give Ambigous through HasRows below.
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    rowCount++;

                                    if (rowCount > 1) break;

                                    businessId = dataReader.GetInt32(0);
                                }
                                if (rowCount == 1)
                                {
                                    entityReco.BusinessId = businessId;
                                    entityReco.AssociationId = Guid.NewGuid();
                                    entityReco.State = RecognitionState.Founded;
                                }
                                else
                                {
                                    // BusinessId is reset so an earlier value on the record is not
                                    // kept when the match is not unique.
                                    entityReco.BusinessId = 0;
                                    if (dataReader.HasRows)
                                        entityReco.State = RecognitionState.Ambigous;
                                    else
                                        entityReco.State = RecognitionState.Lost;
                                }
                                dataReader.Close();
                            }
                        }
                    }
                }
                #endregion

                // The transaction only wraps reads here, and completing it commits nothing.
                ts.Complete();
            }
            return datas;
        }
        #endregion

        #region DestructionModesRecognitionAsso
        /// <summary>
        /// Méthode permettant de trouver le type de destruction via l'associatif donnée
        /// </summary>
        /// <param name="datas">Les données du fichier EDI</param>
        /// <param name="keys">Les données cohérante à récupérer</param>
        /// <param name="importId">permet de savoir le partenaire</param>
        /// <param name="businessResult">Le code resultat</param>
        /// <returns>La liste des types de destructions reconnu</returns>
        /// <acitivy TermsUsed>
        ///   <term key="VAR_RECOGNITION_DESTRUCTIONMODE_ASSO">Récupération du type de destruction via l'associatif</term>
        /// </acitivy>
        public List<DestructionModeRecognition> DestructionModesRecognitionAsso(List<DestructionModeRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");

            businessResult = new BusinessResult();           // Création du codeRésultat
            FindedAssociation association;                   // Contiendra l'id de l'item le plus ressemblant
            Dictionary<string, string> values;                // Contient les clés courantes

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {

                    #region Connection
                    using (Connect connect = new Connect())
                    {

                        connect.Open();

                        foreach (DestructionModeRecognition entityReco in datas)
                        {
                            values = new Dictionary<string, string>();
                            foreach (string key in keys)
                            {
                                // Both name keys take the same record Name, so a partner
                                // association can be matched through either key.
                                if (key == "VAR_DESTRUCTIONMODE_NAMEIP" || key == "VAR_DESTRUCTIONMODE_NAMEIS")
                                {
                                    values.Add(key, entityReco.Name);
                                }
                            }
                            association = SearchValuesInAssociation(values, Concept.DestructionMode, importId, connect, businessResult);
                            if (association != null)
                            {
                                entityReco.AssociationId = association.AssociationId;
                                // Saved associations keep BusinessId as text. It has to parse as
                                // an invariant-culture integer, or a FormatException escapes the
                                // SqlException catch.
                                entityReco.BusinessId = int.Parse(association.BusinessId, CultureInfo.InvariantCulture);
                                entityReco.State = association.State;
                            }
                            else
                            {
                                entityReco.AssociationId = Guid.NewGuid();
                                entityReco.State = RecognitionState.Lost;
                            }
                        }

                    }
                    #endregion
                }
                catch (SqlException sqlSearchAssociationException)
                {
                    var exceptionHandler = new SqlDataExceptionHandler<object>();
                    exceptionHandler.Analyze(sqlSearchAssociationException, businessResult);  //permet d'analyser la remonté d'erreur venant du serveur sql
                }

                // The scope completes even after a caught SqlException, so records processed
                // before the error keep their new state.
                ts.Complete();
            }

            return datas;
        }
        #endregion
        #endregion

        #region FarmingKind
        #region FarmingKindsRecognitionOrtho
        /// <summary>
        /// Méthode permettant de trouver le type de culture via l'ortho donnée
        /// </summary>
        /// <param name="datas">Les données du fichier EDI</param>
        /// <param name="keys">Les données cohérante à récupérer</param>
        /// <param name="businessResult">Le code resultat</param>
        /// <returns>La liste des types de cultures reconnu</returns>
        /// <acitivy TermsUsed>
        ///   <term key="VAR_RECOGNITION_FARMINGKIND_ORTHO">Récupération du type de culture via l'ortho donnée</term>
        /// </acitivy>
        public List<FarmingKindRecognition> FarmingKindsRecognitionOrtho(List<FarmingKindRecognition> datas, List<string> keys, out BusinessResult businessResult)
		{
			// Only non-null lists get past these checks; an empty datas list runs no query and is
			// returned as is.
			ParameterHelper.CheckNullParameter(datas, "datas");
			ParameterHelper.CheckNullParameter(keys, "keys");

			businessResult = new BusinessResult();   // Création du codeRésultat
			int businessId = 0;

			#region Construction de la requête
			StringBuilder farmingKindQuery = new StringBuilder (@"  SELECT Id 
                        FROM PV_System.FarmingKind 
                        WHERE PV_System.FarmingKind.DomainId = @DomainId ");
								
			// Each key adds one AND clause, so the built query holds exactly the filters the keys
			// ask for. With no known key it filters on the domain alone, and every domain row
			// counts, which turns most records Ambigous.
			foreach (string key in keys)
			{
					switch (key)
					{
					case "VAR_FARMINGKIND_NAME":
							
                        //si le concept importé vient d'un concept accès alors la recherche ne doit pas être sensible à la casse
                        //Si c'est un accent c'est ok les recherches sont sensibles à l'accent quelque soit le coiicationnement fort ou faible
                        farmingKindQuery.Append("AND @inputValue = "+SqlQueryService.GetFilterResourceString("NameResourceId")+SqlQueryService.GetCollate()+" ");
						break;
					case "VAR_FARMINGKIND_CODESIEX":
						farmingKindQuery.Append("AND SiexCode = @SiexCode ");
						break;
					}
			}
			// Fin de requête
			farmingKindQuery.Append(";");
			#endregion
			using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
					#region Recognition
					using (Connect connect = new Connect())
					{
							connect.Open();

							using (SqlCommand command = connect.CreateSqlCommand(farmingKindQuery.ToString()))
							{
									// la reconnaissance se fait dans l'ordre des associations decroissantes
									foreach (FarmingKindRecognition entityReco in datas)
									{
											//si la reco est déja faite on skip car on privilégie la clé la plus puissante
											if (entityReco.State == RecognitionState.Founded)
													continue;
											command.Parameters.Clear();
											command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
											// Parameters are added from the same keys list as the
											// clauses, so each placeholder in the query gets a
											// value. The two loops must stay in step whenever a
											// key is added.
											foreach (string key in keys)
											{
													switch (key)
													{
													case "VAR_FARMINGKIND_NAME":
															command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", entityReco.Name));
															break;
													case "VAR_FARMINGKIND_CODESIEX":
															command.Parameters.Add(SqlQueryService.CreateIntParameter("@SiexCode", entityReco.CodeSIEX));
															break;
													}
											}

											// Compte pour mesurer le résultat renvoyé par la requête
											int rowCount = 0;


											using (SqlDataReader dataReader = command.ExecuteReader())
											{
													// Reading stops at the second row. One row means a
													// single match; two or more are enough to call it
													// ambiguous, so the rest are never read.
													while (dataReader.Read())
													{
															rowCount++;

															if (rowCount > 1) break;

															businessId = dataReader.GetInt32(0);
													}
													if (rowCount == 1)
													{
															// The Id column is cast straight to the FarmingKind
															// enum, so the stored ids and the enum values must
															// line up.
															entityReco.BusinessId = (FarmingKind)businessId;
															entityReco.AssociationId = Guid.NewGuid();
															entityReco.State = RecognitionState.Founded;
													}
													else if (dataReader.HasRows)
															entityReco.State = RecognitionState.Ambigous;
													else
															entityReco.State = RecognitionState.Lost;
													dataReader.Close();
											}
									}
							}
					}
					#endregion

					ts.Complete();
			}
			return datas;
		}
		#endregion

		#region FarmingKindsRecognitionAsso
		/// <summary>
		/// Méthode permettant de trouver le type de culture via l'associatif donnée
		/// </summary>
		/// <param name="datas">Les données du fichier EDI</param>
		/// <param name="keys">Les données cohérante à récupérer</param>
		/// <param name="importId">permet de savoir le partenaire</param>
		/// <param name="businessResult">Le code resultat</param>
		/// <returns>La liste des types de cultures reconnu</returns>
		/// <acitivy TermsUsed>
		///   <term key="VAR_RECOGNITION_FARMINGKIND_ASSO">Récupération du type de culture via l'associatif</term>
		/// </acitivy>
		public List<FarmingKindRecognition> FarmingKindsRecognitionAsso(List<FarmingKindRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(datas, "datas");
			ParameterHelper.CheckNullParameter(keys, "keys");

			businessResult = new BusinessResult();           // Création du codeRésultat
			FindedAssociation association;                   // Contiendra l'id de l'item le plus ressemblant
			Dictionary<string, string> values;                // Contient les clés courantes

			using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
				try
				{

					#region Connection
					using (Connect connect = new Connect())
					{
					
						connect.Open();

						foreach (FarmingKindRecognition entityReco in datas)
						{
							// A new dictionary per record, so keys from one record never leak into
							// the next search.
							values = new Dictionary<string, string>();
							foreach (string key in keys)
							{
								if (key == "VAR_FARMINGKIND_NAME")
								{
									values.Add(key, entityReco.Name);
								}
							}
							// Only a name key is passed. With no matching key the search gets an
							// empty dictionary, and the record's result depends wholly on what
							// SearchValuesInAssociation does with it.
							association = SearchValuesInAssociation(values, Concept.FarmingKind, importId, connect, businessResult);
							if (association != null)
							{
								entityReco.AssociationId = association.AssociationId;
								// This parse uses the current culture, unlike the destruction-mode
								// parse, which uses the invariant culture. The stored BusinessId
								// text must be a plain integer either way.
								entityReco.BusinessId = (FarmingKind)int.Parse(association.BusinessId, CultureInfo.CurrentCulture);
								entityReco.State = association.State;
							}
							else
							{
								// A record with no saved association gets a fresh AssociationId,
								// so a later association can be stored for it.
								entityReco.AssociationId = Guid.NewGuid();
								entityReco.State = RecognitionState.Lost;
							}
						}
						
					}
					#endregion
				}
				catch (SqlException sqlSearchAssociationException)
				{
					var exceptionHandler = new SqlDataExceptionHandler<object>();
					exceptionHandler.Analyze(sqlSearchAssociationException, businessResult);  //permet d'analyser la remonté d'erreur venant du serveur sql
				}

				// The scope completes even after a caught SqlException. Records handled before the
				// error keep their new state, and the error is reported through businessResult.
				ts.Complete();
			}

			return datas;
		}
		#endregion
		#endregion

		#region HarvestYear
		#region HarvestYearsRecognitionOrtho
		/// <summary>
		/// Méthode permettant de trouver l'identifiant du campagne via l'ortho donnée
		/// </summary>
		/// <param name="datas">Les données du fichier EDI</param>
		/// <param name="keys">Les données cohérante à récupérer</param>
		/// <param name="businessResult">Le code resultat</param>
		/// <returns>La liste des campagnes reconnu</returns>
		/// <acitivy TermsUsed>
		///   <term key="VAR_RECOGNITION_HARVESTYEAR_ORTHO">Récupération de la campagne via l'ortho donnée</term>
		/// </acitivy>
		public List<HarvestYearRecognition> HarvestYearsRecognitionOrtho(List<HarvestYearRecognition> datas, List<string> keys, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(datas, "datas");
			ParameterHelper.CheckNullParameter(keys, "keys");

			businessResult = new BusinessResult();   // Création du codeRésultat
			Guid businessId = Guid.Empty;

			#region Construction de la requête
			string harvestYearQuery = @"SELECT Id as Id FROM PV.HarvestYear WHERE YearId = @Year AND DomainId = @DomainId";
			#endregion
			using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
					#region Recognition
					using (Connect connect = new Connect())
					{
							connect.Open();

							using (SqlCommand command = connect.CreateSqlCommand(harvestYearQuery))
							{
									int rowCount;
									// la reconnaissance se fait dans l'ordre des associations decroissantes
									foreach (HarvestYearRecognition entityReco in datas)
									{
											//si la reco est déja faite on skip car on privilégie la clé la plus puissante
											if (entityReco.State == RecognitionState.Founded)
													continue;

											rowCount = 0;
											command.Parameters.Clear();
											command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
											command.Parameters.Add(SqlQueryService.CreateIntParameter("@Year", entityReco.YearId));

											// Reading stops at two rows. One row is a unique
											// harvest year, two are ambiguous and none is lost.
											using (SqlDataReader dataReader = command.ExecuteReader())
											{
													while (dataReader.Read())
													{
															rowCount++;
															//Si 2 éléments sont retournés alors c'est ambigu
															if (rowCount > 1)
																	break;
															// The same businessId variable serves every record.
															// It is only read back when exactly one row was
															// found for this record.
															businessId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
													}
											}

											// State is set after the reader is disposed. rowCount
											// alone decides it, unlike the other methods, which
											// use HasRows.
											if (rowCount == 1)
											{
													entityReco.HarvestYearId = businessId;
													entityReco.AssociationId = Guid.NewGuid();
													entityReco.State = RecognitionState.Founded;
											}
											else
													if (rowCount == 0)
															entityReco.State = RecognitionState.Lost;
													else
															entityReco.State = RecognitionState.Ambigous;
									}
							}
					}
					#endregion

					ts.Complete();
			}
			return datas;
		}
		#endregion
		#endregion

		#region Targets

		/// <summary>
		/// Creates the local copy of a national target found with result code 3. tempId is the
		/// national item's Id, and it is stored as NationalId so that the next lookup for the same
		/// code returns code 2 and does not create another copy.
		/// </summary>
		private static BusinessResult CreateTargetFromReferential(FunctionManager functionManager, TargetRecognition entityReco, Guid tempId)
		{
			BusinessResult businessResult = new BusinessResult();

			#region Droits
			// functionManager is a value parameter, so loading it here does not reach the caller's
			// variable. Each call made with null loads the rights again.
			if (functionManager == null)
				functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
			#endregion

			// Either the creation right or the add-from-referential right on function "83" is
			// enough to create the copy. Without both, the record is set to Lost.
			if ((FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "83") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "83")))
			{
				// Instancier un service
				TargetDalService targetDalService = new TargetDalService();
				LoadListService loadListService = new LoadListService();


				LookupTargetFilter lookupTargetFilter = new LookupTargetFilter();
				lookupTargetFilter.DataKinds = DataKinds.All;
				lookupTargetFilter.LoadingLevel = LoadingLevel.All;
				lookupTargetFilter.IdsToLoad = new HashSet<Guid>() { tempId };

				BusinessResult workResult;
				// Exactly one Id is requested, and First() throws if LoadTargets returns no item.
				LookupTarget lookupTarget = loadListService.LoadTargets(lookupTargetFilter, out workResult).First();

				if (lookupTarget != null)
				{
					// The copy needs a name that no existing target uses, invisible ones included.
					BusinessResult<string> nameResult = CreateTargetNameUnique(lookupTarget.Name);
					workResult.Merge(nameResult);

					Target target = new Target();

					target.Name = nameResult.Value;
					target.IsVisible = 1;
					target.Id = System.Guid.NewGuid();
					target.NationalId = tempId;
					target.TargetKindId = lookupTarget.TargetKindId;
					target.IsVisible = 1;
					TargetCollection targetCollection = new TargetCollection();
					targetCollection.Add(target);
					targetDalService.AddTargets(targetCollection, new TargetFilter(), null, workResult);
					businessResult.Merge(workResult);


					// The record now points to the new local copy, not to the national item.
					entityReco.BusinessId = target.Id;
					// Nous détectons ici nous reconnaissons un élèment du RO mais nous devons créer sa copie dans le RF.
					entityReco.State = RecognitionState.Founded;
				}
			}
			else
			{
				entityReco.State = RecognitionState.Lost;
			}

			// Errors from the rights lookup, loading, naming and AddTargets are all returned
			// in this result.
			return businessResult;
		}

		/// <summary>
		/// Returns the reference name if it is free. Otherwise it tries numbered suffixes from 2 up
		/// until it finds a free name. Example: with "Mildiou" and "Mildiou2" both taken, it
		/// returns "Mildiou3".
		/// </summary>
		private static BusinessResult<string> CreateTargetNameUnique(string targetRefName)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult<string> nameResult = new BusinessResult<string>();
			nameResult.Value = targetRefName;


			TargetDalService service = new TargetDalService();
			int i = 2;
			// DisplayOnlyVisibleInList = false makes hidden targets count as taken too.
			bool result = service.LoadTargets(new TargetFilter() { DefaultFilterSettings = new DefaultFilterSettings() { DisplayOnlyVisibleInList = false }, Name = targetRefName }, businessResult).Count == 0;
			// The loop ends only when a name is free. Each try costs one LoadTargets call.
			while (!result)
			{
				string name = targetRefName + i.ToString();
				// Names are kept to 36 characters by cutting the base name to make room for the
				// suffix. Example: a 36-character name with i = 2 gives 37 characters, so one
				// character is cut, leaving 35 characters plus "2". From i = 10 on, two characters
				// are cut.
				if (name.Length > 36)
				{
					name = targetRefName.Substring(0, targetRefName.Length - (name.Length - 36)) + i.ToString();
				}
				if (service.LoadTargets(new TargetFilter() { DefaultFilterSettings = new DefaultFilterSettings() { DisplayOnlyVisibleInList = false }, Name = name }, businessResult).Count == 0)
				{
					result = true;
					nameResult.Value = name;
				}
				else
					++i;
			}

			nameResult.Merge(businessResult);
			return nameResult;
		}


		#region TargetsRecognitionRef
		/// <summary>
		/// Méthode permettant de trouver un item du référentiel
		/// </summary>
		/// <param name="datas">Les données du fichier EDI</param>
		/// <param name="isImportedConcept">Concept iimporté pour savoir si la reco se fait sur le RN</param>
		/// <returns>La liste des objetss reconnues</returns>
		/// <acitivy TermsUsed>
		///   <term key="VAR_RECOGNITION_TARGET_REF">Dossier à partir du référentiel</term>
		/// </acitivy>
		public static BusinessResult<List<TargetRecognition>> TargetsRecognitionRef(List<TargetRecognition> datas, bool isImportedConcept)
		{
			// Result codes from the query are: 1 for a local target with the code, 2 for a local
			// target linked through NationalId to a national one with the code, 3 for a national
			// target only, so a local copy must be created, and 4 for nothing found.
			ParameterHelper.CheckNullParameter(datas, "datas");

			int resultCode = 0;
			FunctionManager functionManager = null;

			BusinessResult<List<TargetRecognition>> targetRecognitionBusinessResult = new BusinessResult<List<TargetRecognition>>();
			#region Construction de la requête
			string query;

			// For an imported concept only the national list is searched. A hit there returns code
			// 2 with the national Id itself, and no copy is made.
			if (isImportedConcept)
			{
				query = @"declare @ResultCode int, @ItemId uniqueidentifier;
                            -- on recherche donc dans le référentiel un item avec ce code                        	                        
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RN.Id 
                            FROM		PV.Target		RN
                            WHERE	RN.EDICode		= @Code
                            AND		RN.DomainId = @LanlavikDomainId                           	                       
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";
			}
			else
			{
				// Local targets come first, then a local copy of a national target, then the
				// national target alone. When several local rows match, ORDER BY Name decides
				// which Id ends in the variable.
				query = @"declare @ResultCode int, @ItemId uniqueidentifier;
                    SELECT @ResultCode = 1 , @ItemId = PV.Target.Id 
                        FROM PV.Target 
                        WHERE PV.Target.EDICode =@Code  
                          AND PV.Target.DomainId=@DomainId
                        ORDER BY PV.Target.Name
  
                        if @ResultCode IS NULL -- aucun item dossier n'existe avec ce code, on recherche donc dans le référentiel un item avec ce code
                        begin
                            -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                            -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                            SELECT TOP 1 @ResultCode = 2 , @ItemId =RF.Id 
                            FROM		PV.Target		RF
                            INNER JOIN	PV.Target		RN
                                ON RF.NationalId = RN.Id
                            WHERE	RF.DomainId = @DomainId
                            AND		RN.EDICode		= @Code
                            AND		RN.DomainId = @LanlavikDomainId
                            ORDER BY RF.Name

                            If @ResultCode IS NULL
                            begin
                                -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                                -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                                SELECT @ResultCode = 3, @ItemId = PV.Target.Id 
                                FROM PV.Target
                                WHERE PV.Target.DomainId = @LanlavikDomainId
                                AND PV.Target.EDICode = @Code
                            end
                            If @ResultCode IS NULL 
                            begin
                                -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                SELECT @ResultCode = 4 , @ItemId = PV.NEWEMPTYID() ;
                            end
                    end
                    SELECT @ResultCode as ResultCode, @ItemId as ItemId";
			}
			#endregion
			#region Recognition

			// Records already Founded by a stronger key are skipped. A new connection is opened
			// for each remaining record.
			foreach (TargetRecognition targetRecognition in datas)
			{
				//si la reco est déja faite on skip car on privilégie la clé la plus puissante
				if (targetRecognition.State == RecognitionState.Founded)
					continue;

				Guid businessId = Guid.Empty;
				resultCode = 0;
				using (Connect connect = new Connect())
				{

					connect.Open();
					try
					{
						using (SqlCommand command = connect.CreateSqlCommand(query))
						{
							command.Parameters.Clear();
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
							command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

							command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", targetRecognition.Code));

							using (SqlDataReader dataReader = command.ExecuteReader())
							{
								// resultCode stays 0 when no row is read or a SqlException is
								// caught. In that case none of the branches below runs, and the
								// record keeps its previous state.
								resultCode = 0;

								if (dataReader.Read())
								{
									resultCode = SqlQueryService.GetIntFromDataReader(dataReader, "ResultCode");
									businessId = SqlQueryService.GetGuidFromDataReader(dataReader, "ItemId");
								}
							}
						}
					}
					catch (SqlException sqlSearchIdException)
					{
						var exceptionHandler = new SqlDataExceptionHandler<object>();
						exceptionHandler.Analyze(sqlSearchIdException, targetRecognitionBusinessResult);  //permet d'analyser la remonté d'erreur venant du serveur sql
					}

				}

				if (resultCode == 1 || resultCode == 2)
				{
					targetRecognition.BusinessId = businessId;
					targetRecognition.State = RecognitionState.Founded;
				}
				else if (resultCode == 3)
				{
					// functionManager is still null here, so CreateTargetFromReferential loads the
					// rights on each code 3 record.
					targetRecognitionBusinessResult.Merge(CreateTargetFromReferential(functionManager, targetRecognition, businessId));
				}
				else if (resultCode == 4)
				{
					targetRecognition.State = RecognitionState.Lost;
				}
			}
			#endregion
			// The same list instance is returned, updated in place.
			targetRecognitionBusinessResult.Value = datas;
			return targetRecognitionBusinessResult;
		}
		
		#endregion
		#endregion
		#endregion
	}
}
