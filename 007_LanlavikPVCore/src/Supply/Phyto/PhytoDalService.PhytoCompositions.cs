using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Service d'accès aux données des phytos.
    /// </summary>
    public partial class PhytoDalService : SupplyDalService
    {
        /// <summary>
        /// Récupération des PhytoCompositions du phyto nationnal associé au phyto en cours, et pour le domaine en cours de l'utilisateur.
        /// </summary>
        /// <param name="referentialPhytoId">Identifiant du phyto nationnal.</param>
        /// <param name="userUnitId">Identifiant de l'unité d'usage utilisateur pour la conversion</param>
        /// <param name="domainId">Identifiant du domaine.</param>
        /// <param name="unitConversionMode">Mode de conversion pour la méthode. Utilisé dans le cas d'une synchronisation mobile.</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier renfermant les PhytoCompositions récupérées en base de données.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public static BusinessResult<PhytoCompositionCollection> LoadPhytoCompositionsFromNationalPhyto(Guid referentialPhytoId, Guid userUnitId, int domainId, UnitConversionMode unitConversionMode, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(referentialPhytoId, "phytoId");
            ParameterHelper.CheckNullParameter(domainId, "domainId");
            BusinessResult<PhytoCompositionCollection> result = new BusinessResult<PhytoCompositionCollection>();

            Dictionary<Guid, decimal> unitToRealDenominatorConversions = null;
            
            PhytoComposition phytoComposition;
            Guid unitId;
            ActiveSubstanceCollection newActiveSubstances = new ActiveSubstanceCollection();
            Guid referentialActiveSubstanceId;

            // Dictionnaire permettant d'accrocher l'identifiant des compositions, avec un identifiant à récupérer depuis le référentiel (ReferentialActiveSubstanceId), 
            // lorsque la composition ne fait pas référence à une sa d'utilisateur existante (UserActiveSubstanceId)
            Dictionary<Guid, Guid> compositionIdToReferentialActiveSubstanceId = new Dictionary<Guid, Guid>();

            BusinessResult<Lanlavik.PV.Common.Supply.ActiveSubstance.ActiveSubstance> substanceResult;

            using (DataAccessSession<SqlDataExceptionHandlerPhytoComposition> session = new DataAccessSession<SqlDataExceptionHandlerPhytoComposition>(connect, result))
            {
                // The national compositions are stored under the Lanlavik domain, while the
                // matching user active substance is looked up in the target domain through
                // NationalActiveSubstanceId. NEWID() gives each returned row a fresh composition
                // id, so every call yields ids that are not yet in the database and can be
                // inserted as new rows.
                string query = @"  SELECT NEWID() AS PhytoCompositionId, PV.PhytoComposition.ActiveSubstanceId AS ReferentialActiveSubstanceId, PV.ActiveSubstance.Id AS UserActiveSubstanceId, PV.PhytoComposition.Concentration AS Concentration, PV.Supply.UnitId AS UnitId
                            FROM PV.PhytoComposition
                            INNER JOIN PV.Supply
                            ON ((PV.PhytoComposition.PhytoId = PV.Supply.Id) AND (PV.PhytoComposition.DomainId = PV.Supply.DomainId))
                            LEFT OUTER JOIN PV.ActiveSubstance
                            ON ((PV.PhytoComposition.ActiveSubstanceId = PV.ActiveSubstance.NationalActiveSubstanceId) AND (PV.ActiveSubstance.DomainId = @DomainId))
                            WHERE PV.Supply.Id = @ReferentialPhytoId
                            AND PV.PhytoComposition.DomainId = @LanlavikDomainId;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();

                    command.SetParam("@ReferentialPhytoId", referentialPhytoId);
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    // The conversion table is loaded only in Conversion mode. In any other mode
                    // the dictionary stays null and the concentrations are returned as stored.
                    if (unitConversionMode == UnitConversionMode.Conversion)
                    {
                        unitToRealDenominatorConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Denominator, session.Connection as Lanlavik.Progiciel.Data.Connect, result);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        result.Value = new PhytoCompositionCollection();

                        #region Parcours des données lues en base     
                        while (reader.Read())
                        {
                            phytoComposition = new PhytoComposition();
                            phytoComposition.Id = reader.GetGuidValue("PhytoCompositionId");
                            phytoComposition.Concentration = reader.GetValue<decimal>("Concentration");

                            if (unitConversionMode == UnitConversionMode.Conversion)
                            {
                                // An empty user unit falls back to the unit of the national supply
                                // row, so the caller can request conversion without choosing a
                                // unit.
                                if (userUnitId.IsNullOrEmpty())
                                {
                                    unitId = reader.GetGuidValue("UnitId");
                                }
                                else
                                {
                                    unitId = userUnitId;
                                }

                                // The stored value is in the denominator reference unit and is
                                // converted out into the chosen usage unit. This is the reverse of
                                // the ConvertToReferenceUnit call that AddPhytoCompositions makes
                                // when it writes.
                                phytoComposition.Concentration = UnitHelper.ConvertFromDenominatorReferenceUnit(unitId,
                                                                                                                reader.GetValue<decimal>("Concentration"), 
                                                                                                                unitToRealDenominatorConversions).Value;
                            }
                            // Récupération des identifiants de SA dans les compositions
                            referentialActiveSubstanceId = reader.GetGuidValue("UserActiveSubstanceId");

                            if (!referentialActiveSubstanceId.IsNullOrEmpty())
                            {
                                phytoComposition.ActiveSubstanceId = referentialActiveSubstanceId;
                                
                                
                            }
                            else
                            {
                                // SA d'utilisateur non existante, utilisation de l'identifiant du référentiel, et stockage pour la récupération de la sa du référentiel correspondante après la boucle
                                referentialActiveSubstanceId = reader.GetGuidValue("ReferentialActiveSubstanceId");
                                // Ajout d'un référence de la composition d'identifiant non existant, vers l'identifiant d'une sa du référentiel en chargement ultérieur
                                compositionIdToReferentialActiveSubstanceId.Add(phytoComposition.Id, referentialActiveSubstanceId);
                            }

                            result.Value.Add(phytoComposition);
                        }
                        #endregion
                    }
                }

                // Attribution d'identifiant de SA d'utilisateur pour les compositions liées à une SA du référentiel
                if (result.IsSuccess && result.Value.IsNotNullOrEmpty() && compositionIdToReferentialActiveSubstanceId.Values.Any())
                {
                    // Each referential substance is loaded once per composition. If two
                    // compositions share a substance, it is loaded twice and added twice to
                    // newActiveSubstances, which is why the insert below goes through the unicity
                    // check.
                    foreach (KeyValuePair<Guid, Guid> phytoCompositionId in compositionIdToReferentialActiveSubstanceId)
                    {
                        // Récupération de la SA du référentiel par son identifiant et affectation de l'unité d'usage dans la fonction appelée
                        substanceResult = ActiveSubstanceDalService.LoadActiveSubstanceFromReferentialActiveSubstance(phytoCompositionId.Value, session.Connection);
                        // Merge carries any failure into result. After a failure the loop keeps
                        // running but no longer assigns ids, because each assignment is guarded by
                        // result.IsSuccess.
                        result.Merge(substanceResult);

                        if (result.IsSuccess && substanceResult.Value != null)
                        {
                            newActiveSubstances.Add(substanceResult.Value);
                            
                            //Affectation de l'nouvel identifiant de la sa d'utilisateur à la composition de phyto en cours
                            result.Value.First(item => (item.Id == phytoCompositionId.Key)).ActiveSubstanceId = substanceResult.Value.Id;
                        }
                    }

                    // Addition avec vérifications d'unicité des SA récupérées depuis le référentiel
                    if (result.IsSuccess && newActiveSubstances.Any())
                    {
                        // The return value of this call is merged into result, so a failure
                        // here stops session.Complete.
                        result.Merge(ActiveSubstanceDalService.AddActiveSubstancesWithUnicityCheck(newActiveSubstances, session.Connection));
                    }
                }

                if (result.IsSuccess)
                {
                    // Complete is only reached on success. The session runs on the caller's
                    // connection, so how far the commit reaches depends on that outer connection.
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Récupération des PhytoCompositions du phyto nationnal associé au phyto en cours, et pour le domaine en cours de l'utilisateur.
        /// </summary>
        /// <param name="referentialPhytoId">Identifiant du phyto nationnal.</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier renfermant les PhytoCompositions récupérées en base de données.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public static BusinessResult<PhytoCompositionCollection> LoadPhytoCompositionsFromNationalPhyto(Guid referentialPhytoId, ConnectBase connect)
        {
            // Uses the current domain, no user unit (so the supply's own unit applies) and
            // Conversion mode.
            return LoadPhytoCompositionsFromNationalPhyto(referentialPhytoId, Guid.Empty, SqlQueryService.GetCurrentDomainId(), UnitConversionMode.Conversion, connect);
        }

        /// <summary>
        /// Ajout d'une ou plusieurs ciompositions de phyto.
        /// </summary>
        /// <param name="phytoId">Identifiant du phyto auquel associé les compositions.</param>
        /// <param name="phytoCompositions">Collection de composition de phyto à ajouter au phyto.</param>
        /// <param name="phytoCompositionFilter">Filtre de la composition, portant l'unité et le mode de conversion.</param>
        /// <param name="domainId">Identifiant du domaine à utiliser dans le cadre de l'ajout de la composition.</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier de l'ajout des phytos compositions.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public static BusinessResult AddPhytoCompositions(Guid phytoId, PhytoCompositionCollection phytoCompositions, PhytoCompositionFilter phytoCompositionFilter, int domainId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(phytoId, "phytoId");
            ParameterHelper.CheckNullParameter(phytoCompositions, "phytoCompositions");
            ParameterHelper.CheckNullParameter(phytoCompositionFilter, "phytoCompositionFilter");
            ParameterHelper.CheckNullParameter(domainId, "domainId");
            BusinessResult result = new BusinessResult();
            string query = string.Empty;
            Dictionary<Guid, decimal> unitToRealDenominatorConversions = null;

            using (DataAccessSession<SqlDataExceptionHandlerPhytoComposition> session = new DataAccessSession<SqlDataExceptionHandlerPhytoComposition>(connect, result))
            {
                query = @"  INSERT INTO PV.PhytoComposition (Id, PhytoId, ActiveSubstanceId, Concentration, DomainId)
                            VALUES (@Id, @PhytoId, @ActiveSubstanceId, @Concentration, @DomainId);";

                // The conversion table is loaded even when the filter does not ask for conversion.
                // A failure while loading it makes the method skip every insert.
                unitToRealDenominatorConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Denominator, session.Connection as Lanlavik.Progiciel.Data.Connect, result);

                if (result.IsSuccess)
                {
                    // A new command is created for each composition, and all inserts share one
                    // session, so a constraint error on any row fails the whole batch. An empty
                    // collection inserts nothing and still completes.
                    foreach (PhytoComposition phytoComposition in phytoCompositions)
                    {
                        using (var command = session.CreateSqlCommand(query))
                        {
                            command.ClearParams();

                            command.SetParam("@Id", phytoComposition.Id);
                            command.SetParam("@PhytoId", phytoId);
                            command.SetParam("@ActiveSubstanceId", phytoComposition.ActiveSubstanceId);
                            if (phytoCompositionFilter.UnitConversionMode == UnitConversionMode.Conversion)
                            {
                                // The value is converted from the filter's unit into the reference
                                // unit before it is stored. The filter's UnitConversionMode
                                // defaults to whatever its type's default is. UnlockUserDataPhytos
                                // builds the filter with only UnitId set.
                                command.SetParam("@Concentration", CommonUnitRuleDalService.ConvertToReferenceUnit(phytoCompositionFilter.UnitId, phytoComposition.Concentration, unitToRealDenominatorConversions));
                            }
                            else
                            {
                                command.SetParam("@Concentration", phytoComposition.Concentration);
                            }
                            command.SetParam("@DomainId", domainId);

                            command.ExecuteNonQuery();
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Ajout d'une ou plusieurs ciompositions de phyto.
        /// </summary>
        /// <param name="phytoId">Identifiant du phyto auquel associé les compositions.</param>
        /// <param name="phytoCompositions">Collection de composition de phyto à ajouter au phyto.</param>
        /// <param name="phytoCompositionFilter">Filtre de la composition.</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier de l'ajout des phytos compositions.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public static BusinessResult AddPhytoCompositions(Guid phytoId, PhytoCompositionCollection phytoCompositions, PhytoCompositionFilter phytoCompositionFilter, ConnectBase connect)
        {
            return AddPhytoCompositions(phytoId, phytoCompositions, phytoCompositionFilter, SqlQueryService.GetCurrentDomainId(), connect);
        }

        /// <summary>
        /// Suppression d'un ou plusieurs phytoscompositions.
        /// </summary>
        /// <param name="phytoCompositionIds">Liste d'identifiants des compositions de phyto à supprimer.</param>
        /// <param name="phytoCompositionFilter">Filtre utilisé pour supprimer les compositions de phytos</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier de la suppression des phytos compositions.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public static BusinessResult DeletePhytoCompositions(List<Guid> phytoCompositionIds, PhytoCompositionFilter phytoCompositionFilter, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(phytoCompositionFilter, "phytoCompositionFilter");

            // The null checks only run when both id lists are empty. In that case they throw on
            // whichever of the two is null. If both are non-null but empty, no exception is
            // raised, and the delete then runs against an empty @PhytoIds table and removes
            // nothing.
            if ((phytoCompositionIds == null || !phytoCompositionIds.Any()) &&
                (phytoCompositionFilter.PhytoIds == null || !phytoCompositionFilter.PhytoIds.Any()))
            {
                ParameterHelper.CheckNullParameter(phytoCompositionIds, "phytoCompositionIds");
                ParameterHelper.CheckNullParameter(phytoCompositionFilter.PhytoIds, "phytoCompositionFilter.PhytoIds");
            }

            BusinessResult result = new BusinessResult();
            string query = string.Empty;

            using (DataAccessSession<SqlDataExceptionHandlerPhytoComposition> session = new DataAccessSession<SqlDataExceptionHandlerPhytoComposition>(connect, result))
            {
                query = @"  DELETE FROM PV.PhytoComposition";

                // Composition ids take priority. When they are given, the PhytoIds in the filter
                // are ignored.
                if (phytoCompositionIds != null && phytoCompositionIds.Any())
                {
                    query += " WHERE PV.PhytoComposition.Id IN (SELECT Id FROM @PhytoCompositionIds)";
                }
                else
                {
                    query += " WHERE PV.PhytoComposition.PhytoId IN (SELECT Id FROM @PhytoIds)";
                }
                // The delete is always restricted to the current domain, whatever domain the
                // caller is working in.
                query += " AND PV.PhytoComposition.DomainId = @DomainId";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    // This branch must stay in step with the query text above, so that the table
                    // parameter name matches the one the WHERE clause uses.
                    if (phytoCompositionIds != null && phytoCompositionIds.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoCompositionIds", phytoCompositionIds));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoIds", phytoCompositionFilter.PhytoIds));
                    }
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Suppression des phytoscompositions associés au substances actives.
        /// </summary>
        /// <param name="activeSubstanceIds">Liste d'identifiants des substances actives à supprimer.</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier de la suppression des phytos compositions.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public BusinessResult DeletePhytoCompositions(List<Guid> activeSubstanceIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceIds, "activeSubstanceIds");

            BusinessResult result = new BusinessResult();
            string query = string.Empty;
            using (DataAccessSession<SqlDataExceptionHandlerPhytoComposition> session = new DataAccessSession<SqlDataExceptionHandlerPhytoComposition>(connect, result))
            {
                #region Récupération des identifiants de Phytos intéressés par la suppression des phytoCompositions
                // The affected phytos are collected before the delete, because once the
                // compositions are gone these joins would find nothing to mark for sync. A phyto
                // appears once for each matching composition, so it can be listed more than once.
                query = @"  SELECT PV.Phyto.PhytoId AS PhytoId
                            FROM PV.Phyto
                            INNER JOIN PV.PhytoComposition
                            ON ((PV.Phyto.PhytoId = PV.PhytoComposition.PhytoId) AND (PV.Phyto.DomainId = PV.PhytoComposition.DomainId))
                            INNER JOIN PV.ActiveSubstance
                            ON ((PV.PhytoComposition.ActiveSubstanceId = PV.ActiveSubstance.Id) AND (PV.PhytoComposition.DomainId = PV.ActiveSubstance.DomainId))
                            WHERE PV.ActiveSubstance.Id IN (SELECT Id FROM @ActiveSubstanceIds)
                            AND PV.PhytoComposition.DomainId = @DomainId";

                List<Guid> phytoIds;

                using (var command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActiveSubstanceIds", activeSubstanceIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var reader = command.ExecuteReader())
                    {
                        phytoIds = new List<Guid>();
                        while (reader.Read())
                        {
                            phytoIds.Add(reader.GetGuidValue("PhytoId"));
                        }
                    }
                }
                #endregion

                // When no phyto references these substances, both the delete and the locking are
                // skipped, but the session still completes.
                if (result.IsSuccess && phytoIds.IsNotNullOrEmpty())
                {
                    #region Suppression des phytoCompositions liées à des substances actives dans la liste
                    query = @"  DELETE PV.PhytoComposition
                            FROM PV.PhytoComposition
                            INNER JOIN PV.ActiveSubstance
                            ON ((PV.PhytoComposition.ActiveSubstanceId = PV.ActiveSubstance.Id) AND (PV.PhytoComposition.DomainId = PV.ActiveSubstance.DomainId))
                            WHERE PV.ActiveSubstance.Id IN (SELECT Id FROM @ActiveSubstanceIds)
                            AND PV.PhytoComposition.DomainId = @DomainId";

                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.ClearParams();
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActiveSubstanceIds", activeSubstanceIds));
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        command.ExecuteNonQuery();
                    }
                    #endregion

                    if (result.IsSuccess)
                    {
                        #region Récupération de la liste des identifiants des Phytos à verrouiller pour la synchronisation
                        // Each affected phyto is locked with its sync context, so its changed
                        // composition is picked up by synchronisation. A duplicate id in phytoIds
                        // locks the same record again.
                        foreach (Guid phytoId in phytoIds)
                        {
                            result.Merge(SyncSqlQueryService.LockRecordWithSyncContext(
                                                                        SyncConcept,
                                                                        "PV.Phyto",
                                                                        new List<TableKeyColumn>() { new TableKeyColumn() { Name = "PhytoId", Value = phytoId.ToString() } },
                                                                        session.Connection));
                        }
                        #endregion
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Déverrouillage des phytos utilisateurs à leur sources nationales
        /// </summary>
        /// <param name="referentialPhyto">Phyto du référentiel dont il faut contrôler l'intérêt dans le cadre du déverrouillage</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier du déverrouillage des phytos utilisateurs</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public BusinessResult UnlockUserDataPhytos(Lanlavik.PV.Common.Supply.Phyto.Phyto referentialPhyto, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(referentialPhyto, "referentialPhyto");

            BusinessResult result = new BusinessResult();

            // The dictionary maps each released user phyto id to the domain it belongs to.
            // Compositions are then copied domain by domain.
            BusinessResult<Dictionary<Guid, int>> phytoToUnlock = UnlockUserDataSupplies(referentialPhyto, SupplyCategories.Phyto, connect);
            result.Merge(phytoToUnlock);

            if (result.IsSuccess && phytoToUnlock.Value != null && phytoToUnlock.Value.Any())
            {
                BusinessResult<PhytoCompositionCollection> compositions;

                foreach (KeyValuePair<Guid, int> unlockedPhyto in phytoToUnlock.Value)
                {
                    // Each copy is loaded for the unlocked phyto's domain, so referential
                    // substances are resolved or created in that domain. Guid.Empty as the unit
                    // means the national supply's unit is used.
                    compositions = LoadPhytoCompositionsFromNationalPhyto(referentialPhyto.Id, Guid.Empty, unlockedPhyto.Value, UnitConversionMode.Conversion, connect);
                    result.Merge(compositions);

                    if (result.IsSuccess && compositions.Value != null && compositions.Value.Any())
                    {
                        // The static Add is called with the referential phyto's unit. Its filter
                        // leaves UnitConversionMode at the default, so whether the values are
                        // converted back to the reference unit depends on that default.
                        result.Merge(PhytoDalService.AddPhytoCompositions(unlockedPhyto.Key,
                                                                          compositions.Value,
                                                                          new PhytoCompositionFilter() { UnitId = referentialPhyto.SupplyDescription.UnitId },
                                                                          unlockedPhyto.Value,
                                                                          connect));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Récupération des PhytoCompositions du phyto en cours fonction du critère de recherche.
        /// </summary>
        /// <param name="phyto">Phyto en cours.</param>
        /// <param name="phytoCompositionFilter">Critère de recherche.</param>
        /// <param name="domainId">Identifiant du domaine.</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier renfermant les phytos compositions récupérées en base de données.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public static BusinessResult<PhytoCompositionCollection> LoadPhytoCompositions(Lanlavik.PV.Common.Supply.Phyto.Phyto phyto, PhytoCompositionFilter phytoCompositionFilter, int domainId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(phyto, "phyto");
            ParameterHelper.CheckNullParameter(phytoCompositionFilter, "phytoCompositionFilter");
            ParameterHelper.CheckNullParameter(domainId, "domainId");

            BusinessResult<PhytoCompositionCollection> result = new BusinessResult<PhytoCompositionCollection>();
            result.Value = new PhytoCompositionCollection();
            string query = string.Empty;
            PhytoComposition phytoComposition;
            BusinessResult<PhytoCompositionCollection> nationalCompositions;

            Dictionary<Guid, decimal> unitToRealDenominatorConversions = null;
            Guid unitId;

            using (DataAccessSession<SqlDataExceptionHandlerPhytoComposition> session = new DataAccessSession<SqlDataExceptionHandlerPhytoComposition>(connect, result))
            {
                #region Compositions en base
                // Stored compositions are read only when IsLocked is explicitly false. A null
                // IsLocked skips this block and lets the national block below run instead.
                if (phytoCompositionFilter.IsLocked.HasValue)
                {
                    if (phytoCompositionFilter.IsLocked.Value == false)
                    {
                        query = @"  SELECT PV.PhytoComposition.Id AS PhytoCompositionId
                                , PV.PhytoComposition.ActiveSubstanceId AS ActiveSubstanceId
                                , PV.PhytoComposition.PhytoId AS PhytoId
                                , PV.PhytoComposition.Concentration AS Concentration
                                , PV.Supply.UnitId AS UnitId
                                FROM PV.PhytoComposition
                                INNER JOIN PV.Supply
                                ON (PV.PhytoComposition.PhytoId = PV.Supply.Id)
                                WHERE PV.PhytoComposition.PhytoId = @PhytoId
                                AND PV.PhytoComposition.DomainId = @DomainId;";

                        // Conversion mode loads the table here, and a failure skips the read. The
                        // national branch never depends on this block.
                        if(phytoCompositionFilter.UnitConversionMode == UnitConversionMode.Conversion)
                        {
                            unitToRealDenominatorConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Denominator, session.Connection as Lanlavik.Progiciel.Data.Connect, result);
                        }

                        if(result.IsSuccess)
                        {
                            using (var command = session.CreateSqlCommand(query))
                            {
                                command.ClearParams();

                                command.SetParam("@PhytoId", phyto.Id);
                                command.SetParam("@DomainId", domainId);

                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        phytoComposition = new PhytoComposition();

                                        phytoComposition.Id = reader.GetGuidValue("PhytoCompositionId");
                                        phytoComposition.ActiveSubstanceId = reader.GetGuidValue("ActiveSubstanceId");
                                        phytoComposition.Concentration = reader.GetValue<decimal>("Concentration");

                                        if(phytoCompositionFilter.UnitConversionMode == UnitConversionMode.Conversion)
                                        {
                                            unitId = reader.GetGuidValue("UnitId");

                                            // For a user phyto, the stored concentration is passed
                                            // through ConvertToDenominatorReferenceUnit using the
                                            // supply's own unit. This direction is the opposite of
                                            // the national path.
                                            phytoComposition.Concentration = UnitHelper.ConvertToDenominatorReferenceUnit(unitId,
                                                                                                                          reader.GetValue<decimal>("Concentration"),
                                                                                                                          unitToRealDenominatorConversions).Value;
                                        }

                                        result.Value.Add(phytoComposition);
                                    }
                                }
                            }
                        }
                    }  
                }
                #endregion

                #region Compositions du phyto nationnal
                // This runs when IsLocked is null or true, and only if a national supply id
                // exists. It is the exact complement of the block above, so the result holds
                // either the stored compositions or the national ones, never both.
                if ((!phytoCompositionFilter.IsLocked.HasValue || phytoCompositionFilter.IsLocked.Value != false)
                    && !phytoCompositionFilter.NationalSupplyId.IsNullOrEmpty())
                {
                    // Passing the session connection keeps the national load, and any active
                    // substances it creates, inside this session.
                    nationalCompositions = LoadPhytoCompositionsFromNationalPhyto(phytoCompositionFilter.NationalSupplyId.Value, phytoCompositionFilter.UnitId, domainId, phytoCompositionFilter.UnitConversionMode, session.Connection);
                    result.Merge(nationalCompositions);

                    if (result.IsSuccess && nationalCompositions.Value != null && nationalCompositions.Value.Any())
                    {
                        result.Value.AddRange(nationalCompositions.Value);
                    }
                }
                #endregion

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Récupération des PhytoCompositions du phyto en cours fonction du critère de recherche.
        /// </summary>
        /// <param name="phyto">Phyto en cours.</param>
        /// <param name="phytoCompositionFilter">Critère de recherche.</param>
        /// <param name="connect">Connexion à utiliser pour la requête.</param>
        /// <returns>Résultat métier renfermant les phytos compositions récupérées en base de données.</returns>
        /// <exception cref="ParameterNullException">Au moins un des paramètres obligatoires est null.</exception>
        public static BusinessResult<PhytoCompositionCollection> LoadPhytoCompositions(Lanlavik.PV.Common.Supply.Phyto.Phyto phyto, PhytoCompositionFilter phytoCompositionFilter, ConnectBase connect)
        {
            return LoadPhytoCompositions(phyto, phytoCompositionFilter, SqlQueryService.GetCurrentDomainId(), connect);
        }

        /// <summary>
        /// Suppression des occurences dans la PhytoUse du domaine courant pour un identifiant de produit donné si la PhytoUse ne fait pas partie de la liste des identifiants à conserver
        /// </summary>
        /// <param name="exceptIds">Liste des Phyto à conserver.</param>
        /// <param name="phytoId">Identifiant du product sur lequel travaille l'utilisateur.</param>
        /// <returns>Résultat métier portant le nombre de lignes modifées dans PhytoUse.</returns>
        public static BusinessResult<int> DeletePhytoUses(List<Guid> exceptIds, Guid phytoId)
        {
            BusinessResult<int> result = new BusinessResult<int>();

            // The anti-join deletes every PhytoUse of the product whose id is not in @Ids. An
            // empty exceptIds list therefore deletes all of the product's uses. Despite the
            // summary, the query has no domain filter.
            string query = @"DELETE PU FROM PV.PhytoUse PU
                            LEFT OUTER JOIN @Ids I ON I.id = PU.Id
                            WHERE PU.PhytoSupplyId = @PhytoId and I.Id IS NULL";

            // This session is built without a connection argument, unlike the other methods, which
            // pass the caller's connect.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("DomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("PhytoId", phytoId);
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("Ids", exceptIds));
                    using (var reader = command.ExecuteNonQuery())
                    {
                        // CommandResult is the affected row count that this method returns.
                        result.Value = reader.CommandResult;
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
    }
}
