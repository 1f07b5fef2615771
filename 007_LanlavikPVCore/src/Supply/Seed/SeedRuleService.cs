/*
 * Validates seed supply records against the database and completes them from the variety
 * reference. CheckSeeds runs CheckSeedUnicity once over the whole batch, then checks each seed for
 * a changed farm group and runs the inherited CheckSupply, merging everything into one
 * BusinessResult. Problems are collected as violations rather than thrown, except in
 * CheckSeedUsed, which rethrows SQL errors. When the caller is synchronization, most checks add
 * warnings or sync messages where interactive callers get errors on a property. SetUnicity renames
 * clashing seed names instead of rejecting them, and CompleteEntity fills a seed from a variety
 * looked up first in shared data, then in return data.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.List;
using System.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.List.Crop;
using System.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System.Transactions;
using PVCe = Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// This rule is for Seeds only.
    /// </summary>
    public class SeedRuleService : SupplyRuleService<PVCe.Supply.Seed.Seed>
    {
        #region Services
        /// <summary>
        /// Backing field for the lazily created sync rule service; it stays null until the property
        /// is first read, and that instance is then reused by every later check on this
        /// SeedRuleService.
        /// </summary>
        private SyncSeedRuleService _syncSeedRuleService = null;
        public SyncSeedRuleService SyncSeedRuleService
        {
            get
            {
                if (_syncSeedRuleService == null)//pour optimisation de la récupération des instances
                {
                    _syncSeedRuleService = new SyncSeedRuleService();
                }
                return _syncSeedRuleService;
            }
        }
        #endregion

        #region Méthodes de vérification

        /// <summary>
        /// Runs the batch-level name uniqueness check once, then the per-seed checks, and merges
        /// all findings into a single result. No SQL error handling happens here; each callee
        /// handles its own.
        /// </summary>
        public BusinessResult CheckSeeds(PVCe.Supply.Seed.SeedCollection seeds, bool isWarningTestNeeded)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(seeds, "seeds");
            BusinessResult resultAll = new BusinessResult();
            BusinessResult result;
            // Unicity is checked over the whole collection at once because in-batch duplicates are
            // found by comparing seeds with each other, and no connection is passed, so
            // CheckSeedUnicity sets up its own per seed.
            result = this.CheckSeedUnicity(seeds, isWarningTestNeeded, null);
            resultAll.Merge(result);
            foreach (PVCe.Supply.Seed.Seed seed in seeds)
            {
                // Only Value is read from the farm group change check; its own violations, such as
                // an analysed SQL error, are not merged. Because a SQL error also sets Value to
                // true, that case still yields the FarmGroupId error here.
                if (this.CheckSeedFarmGroupIdChanged(seed).Value)
                {
                    resultAll.EntitiesRef[seed].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Right, BusinessViolationLevel.Error, "Core.Supply.Message.FarmGroupChangeError");
                }
                // CheckSupply comes from the base rule service and its result is merged after the
                // farm group check, so one seed can carry both kinds of violation.
                result = (this.CheckSupply(seed));
                resultAll.Merge(result);
            }
            return resultAll;
        }

        /// <summary>
        /// Checks that the variety, the unit and the farm group referenced by each seed still
        /// exist, writing any findings into the same resultAll. Each call pairs a key selector with
        /// a table and key column name, a data kind mask and the shared message parameters.
        /// </summary>
        public BusinessResult CheckLinkedData(PVCe.Supply.Seed.SeedCollection seeds)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(seeds, "seeds");
            BusinessResult resultAll = new BusinessResult();
            // Varieties and units are searched in both shared and return data, so a seed pointing
            // to a variety that only exists among returns is not reported.
            this.SyncSeedRuleService.CheckExistingData(seeds, seed => seed.VarietyHarvestId, new SyncSeedMessageParameters { MessageId = "Core.Supply.Seed.Message.SyncSeedMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Variety", "VarietyId", DataKinds.Shared | DataKinds.Return, null, resultAll);
            this.SyncSeedRuleService.CheckExistingData(seeds, seed => seed.SupplyDescription.UnitId, new SyncSeedMessageParameters { MessageId = "Core.Supply.Seed.Message.SyncSeedMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Unit", "Id", DataKinds.Shared | DataKinds.Return, null, resultAll);
            // The farm group is searched in shared data only, unlike the variety and unit lookups
            // above.
            this.SyncSeedRuleService.CheckExistingData(seeds, seed => seed.FarmGroupId, new SyncSeedMessageParameters { MessageId = "Core.Supply.Seed.Message.SyncSeedMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.FarmGroup", "Id", DataKinds.Shared, null, resultAll);

            return resultAll;

        }

        /// <summary>
        /// Contrôle l'utilisation des semences
        /// </summary>
        /// <param name="seed"></param>
        /// <returns></returns>
        public BusinessResult CheckSeedUsed(PVCe.Supply.Seed.Seed seed)
        {
            // Looks for any use of the seed, either as a supply on an action support tied to a
            // plot or as an item of a supply entry, each joined back to its farm to get the farm
            // group. A seed with an empty name is skipped and an empty result is returned.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(seed, "seed");
            BusinessResult resultAll = new BusinessResult();

            string query;
            FunctionManager functionManager;
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                SqlDataReader rdr;
                // supplyFarmGroupId keeps the farm group of the last row read; when the seed is
                // used by several farm groups, only that last one is compared in the
                // synchronization branch.
                Guid? supplyFarmGroupId = null;
                // Acts as a found flag rather than a count: it becomes 1 as soon as one usage row
                // is read and stays 0 when the query returns nothing.
                short nbSeed = 0;
                if (seed != null
                    && !string.IsNullOrEmpty(seed.SupplyDescription.Name))
                {

                    // UNION merges the rows from both usage sources and removes duplicate SupplyId
                    // and FarmGroupId pairs; every join also matches DomainId so rows from other
                    // domains never count as a use.
                    query = @"  SELECT
                                            PV.ActionSupport_Supply.SupplyId,
                                            PV.Farm.FarmGroupId
                                        FROM
                                            PV.ActionSupport_Supply
                                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId)
                                            INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.Plot.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)
                                        WHERE
                                            PV.ActionSupport_Supply.SupplyId = @SupplyId
                                            AND
                                            PV.ActionSupport_Supply.DomainId = @DomainId 
                                        
                                        UNION

                                        SELECT
                                            PV.ItemSupplyEntry.SupplyId,
                                            PV.Farm.FarmGroupId
                                        FROM
                                            PV.ItemSupplyEntry
                                            INNER JOIN PV.SupplyEntry ON (PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId)
                                            INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.SupplyEntry.FarmId AND PV.Farm.DomainId = PV.SupplyEntry.DomainId)
                                        WHERE
                                            PV.ItemSupplyEntry.SupplyId = @SupplyId
                                            AND
                                            PV.ItemSupplyEntry.DomainId = @DomainId; ";

                    // Execution de la requête

                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        connect.Open();
                        try
                        {
                            // initialisation paramètres
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", seed.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // Only the existence of rows and the last FarmGroupId matter, so the
                            // reader is drained fully before the decision below.
                            using (rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    nbSeed = 1;
                                    supplyFarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(rdr, "FarmGroupId");
                                }
                            }
                            // Controle de l'utilisation de la semence pour la société du compte
                            if (nbSeed == 1)
                            {
                                // The function manager is fetched only once a use is found, since
                                // it is needed just to build the message key; failures while
                                // fetching are recorded in resultAll.
                                functionManager = ComputeRightDalService.GetFunctions(connect, resultAll, false);
                                string[] parameters = { seed.SupplyDescription.Name };
                                // The message key embeds the FarmGroupResourceKind of function
                                // "43" as text. For example, a kind named X gives
                                // "Core.Supply.Seed.%Activity%.Message.XSeedUsed", so each kind
                                // needs its own resource entry.
                                string messageId = "Core.Supply.Seed.%Activity%.Message." + Lanlavik.PV.Common.Right.FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "43", resultAll).FarmGroupResourceKind.ToString() + "SeedUsed";
                                // During synchronization a used seed is not an error by itself; a
                                // sync message is added only when the stored use and the incoming
                                // seed both have a farm group and those groups differ.
                                if (ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization)
                                {
                                    // Example: usage row farm group A and incoming seed farm group
                                    // B gives a sync message. Incoming B and usage row B gives
                                    // nothing, and so does any case where either side is null or
                                    // empty.
                                    if (!GuidHelper.IsNullOrEmpty(supplyFarmGroupId) && !GuidHelper.IsNullOrEmpty(seed.FarmGroupId) && seed.FarmGroupId != supplyFarmGroupId)
                                    {
                                        this.SyncSeedRuleService.AddBusinessSyncMessage(seed, new SyncSeedMessageParameters { MessageId = "Core.Supply.Seed.Message.SyncSeedMessage", ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.ActionUsedSupply }, connect, resultAll);
                                    }
                                    // on renvoit une erreur à propos du sync action
                                }
                                else
                                {
                                    // envoit de l'erreur
                                    resultAll.AddError(() => seed.FarmGroupId, BusinessErrorKindsPV.EntityRef.UsingError, messageId, parameters);
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // The SQL error is analysed into resultAll for diagnostics but then
                            // rethrown, so the caller gets the exception and never sees this
                            // result.
                            new SqlDataExceptionHandlerSeed().Analyze(ex, seed, resultAll);
                            throw;
                        }
                    }
                }
            }
            return resultAll;
        }

        /// <summary>
        /// Contrôle la modification du groupe de société sur la semence
        /// </summary>
        /// <param name="seed"></param>
        /// <returns></returns>
        public BusinessResult<bool> CheckSeedFarmGroupIdChanged(PVCe.Supply.Seed.Seed seed)
        {
            // Compares the farm group stored for this seed id with the one on the incoming seed.
            // Value is true when they differ, and it is also set to true when a SQL error occurs,
            // so a failed read is treated as a change.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(seed, "seed");
            BusinessResult<bool> resultAll = new BusinessResult<bool>()
            {
                Value = false
            };

            string query = string.Empty;
            // Guid.Empty serves as the no-row marker: if the seed is not found in the domain, it
            // stays Guid.Empty and the check reports no change, which is the case for a seed not
            // yet saved.
            Guid? seedFarmGroupIdFromDb = Guid.Empty;

            // Si la société de la semence n'a pas changée => Nothing
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();

                query = @"SELECT
                                        PV.Seed.SeedId,
                                        PV.Seed.FarmGroupId
                                FROM
                                        PV.Seed
                                WHERE
                                        PV.Seed.SeedId = @SeedId
                                        AND PV.Seed.DomainId = @DomainId;";
                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        // initialisation paramètres
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SeedId", seed.Id));

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                seedFarmGroupIdFromDb = SqlQueryService.GetNullableGuidFromDataReader(rdr, "FarmGroupId");
                            }
                        }
                    }
                    // Contrôle la modification du groupe de société de la semence
                    if (seedFarmGroupIdFromDb != Guid.Empty && seedFarmGroupIdFromDb != seed.FarmGroupId)
                    {
                        resultAll.Value = true;
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerSeed().Analyze(ex, resultAll);
                    // Forcing Value to true on error makes CheckSeeds add its
                    // FarmGroupChangeError, so a database failure blocks the save instead of
                    // letting a farm group change through.
                    resultAll.Value = true;
                }
            }
            return resultAll;
        }
        #endregion Méthodes de vérification

        #region SupplyRuleService

        /// <summary>
        /// Seeds never fail the referential unit check: this override accepts any referential id
        /// without looking at the seed.
        /// </summary>
        public override BusinessResult<bool> CheckSupplyReferentialUnit(PVCe.Supply.Seed.Seed supply, Guid referentialId)
        {
            return new BusinessResult<bool> { Value = true };
        }

        /// <summary>
        /// Initialisation d'une semence à partir du référentiel
        /// </summary>
        /// <param name="supply">semence</param>
        /// <param name="referentialId">id de l'article</param>
        /// <returns>résultat</returns>
        public override BusinessResult CompleteEntity(PVCe.Supply.Seed.Seed supply, Guid referentialId)
        {
            //liste des variétés semences courantes et en retours à compléter
            LoadListService loadListService = new LoadListService();

            // The variety matching the referential id is loaded at label level from shared data
            // first; only if none comes back is the return data searched.
            LookupVarietyFilter filter = new LookupVarietyFilter();
            filter.LoadingLevel = LoadingLevel.Label;
            filter.DataKinds = DataKinds.Shared;
            filter.IdsToLoad.Add(referentialId);

            BusinessResult result;
            // The out result is replaced by each load, so after the fallback search only that
            // second load's violations are checked.
            Common.List.Crop.LookupVarietyCollection varieties = loadListService.LoadVarieties(filter, out result);
            // La variété n'a pas été trouvée dans la référence Crop courante, on regarde dans les retours.
            if (result.HasViolations())
            {
                return result;
            }

            // Count zero with no violations means the variety is not in shared data, which is the
            // only case that triggers the search in return data.
            if (varieties.Count == 0)
            {
                LoadListService loadRetListService = new LoadListService();

                LookupVarietyFilter retFilter = new LookupVarietyFilter();
                retFilter.LoadingLevel = LoadingLevel.Label;
                retFilter.DataKinds = DataKinds.Return; // recherche ou référence de en retour
                retFilter.IdsToLoad.Add(referentialId);

                varieties = loadRetListService.LoadVarieties(retFilter, out result);
            }
            if (result.HasViolations())
            {
                return result;
            }
            // When both searches return nothing, the error is attached to VarietyHarvestId with
            // the same deleted-data kind used by CheckLinkedData, and the seed is left unchanged.
            if (varieties.Count == 0)
            {
                result.AddError(() => supply.VarietyHarvestId, BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted, "Core.Supply.Seed.Message.SyncSeedMessage");
                return result;
            }
            supply.VarietyHarvestId = referentialId;
            // Neither search found the variety: an error is returned before this indexer.
            supply.VarietyName = varieties[0].Name;
            // An existing product code is kept; the variety code is copied only when the seed has
            // no code yet.
            if (string.IsNullOrEmpty(supply.SupplyDescription.Code))    // pas de code dans le produit courant -> on copie le code de la variété (Code Varietal Crop Store)
            {
                supply.SupplyDescription.Code = varieties[0].Code;
            }
            // ReferentialSupplyId is cleared once the seed has been filled from the variety, so
            // after completion the seed holds no referential supply link.
            supply.SupplyDescription.ReferentialSupplyId = null;

            return result;
        }

        /// <summary>
        /// Public entry point for the uniqueness check without a caller connection; passing null
        /// lets CheckSeedUnicity obtain a local connection for each seed.
        /// </summary>
        public BusinessResult CheckUnicity(PVCe.Supply.Seed.SeedCollection seeds, bool isWarningTestNeeded)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(seeds, "seeds");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(isWarningTestNeeded, "isWarningTestNeeded");
            return this.CheckSeedUnicity(seeds, isWarningTestNeeded, null);
        }

        /// <summary>
        /// Vérifie pour chaque item de la liste des semences l'existance d'un produit avec le même nom et la même espèce en gardant en priorité les semences des comptes.
        /// </summary>
        /// <param name="seeds">liste de semences</param>
        /// <returns>résultats</returns>
        public BusinessResult CheckSeedUnicity(PVCe.Supply.Seed.SeedCollection seeds, bool isWarningTestNeeded, Lanlavik.Progiciel.Data.Connect connect = null)
        {
            // Works in two passes: duplicates inside the given collection are flagged first
            // without touching the database, then each remaining seed is checked against the Seed
            // table in its domain. An optional caller connection is reused through the DalHelper
            // helpers.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(seeds, "seeds");
            BusinessResult resultAll = new BusinessResult();
            PVCe.Supply.Seed.SeedCollection currentSeeds = new PVCe.Supply.Seed.SeedCollection();
            SqlCommand cmd;
            BusinessResult result;
            BusinessResult seedResult;
            string query;
            int domainId;
            Connect connectLocal = null;
            FunctionManager functionManager;

            // The domain id is read from the context only to compare it with the synchronization
            // domain below; queries themselves take the domain through CreateDomainIdParameter.
            domainId = PVContextService.GetLanlavikDomain(out result);
            if (result.HasViolations())
            {
                resultAll.Merge(result);
                return resultAll;
            }

            // queryFarmGroupName supplies the farm group name for the distributor message, and
            // queryIsWarningTestNeeded returns 1 when another seed in the domain with the same
            // name and species has no farm group.
            string queryFarmGroupName = @" SELECT Name
                                            FROM PV.FarmGroup
                                            WHERE PV.FarmGroup.Id = @FarmGroupId AND PV.FarmGroup.DomainId = @DomainId";
            // requete pour la semence courante
            string queryIsWarningTestNeeded = @"IF EXISTS (SELECT PV.Supply.Id
                                                                FROM 
                                                                        PV.Supply INNER JOIN
                                                                        PV.Seed ON PV.Supply.Id = PV.Seed.SeedId INNER JOIN
                                                                        PV.Variety ON PV.Seed.VarietyId = PV.Variety.VarietyId INNER JOIN
                                                                        PV.Harvest ON PV.Variety.VarietyId = PV.Harvest.Id
                                                                WHERE 
                                                                    PV.Supply.Name = @Name
                                                                    AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                                                    AND PV.Seed.DomainId = @DomainId
                                                                    AND PV.Seed.SeedId <> @SupplyId
                                                                    AND PV.Seed.FarmGroupId IS NULL)                                                                    
                                                        SELECT 1
                                                    ELSE
                                                        SELECT 0;";

            #region Récupération du FunctionManager
            // The function manager is needed for functions "43" and "45"; if loading it records
            // any violation, the method returns before any seed is checked.
            functionManager = ComputeRightDalService.GetFunctions(connect, resultAll, false);
            #endregion

            #region Si échec de la récupération des fonctions => fin de la fonction

            if (resultAll.HasViolations())
            {
                return resultAll;
            }

            #endregion Si échec de la récupération des fonctions => fin de la fonction

            #region Vérification de la saisie en double dans db dans le tableau de semences en paramètre

            // In-memory pass: the first seed of each name, species and farm group combination goes
            // into currentSeeds, and later matches are reported without ever reaching the database
            // pass.
            foreach (PVCe.Supply.Seed.Seed seed in seeds)
            {
                // Two seeds clash when name and species id match and both farm groups are null or
                // both hold the same value. Example: "A" species 5 with null and "A" species 5
                // with null clash; "A" species 5 with group G and "A" species 5 with null do not.
                if (currentSeeds.Find(se => (((PVCe.Supply.Supply)se).SupplyDescription.Name == ((PVCe.Supply.Supply)seed).SupplyDescription.Name) && (se.BotanicalSpecies.Id == seed.BotanicalSpecies.Id) && (!se.FarmGroupId.HasValue && (!seed.FarmGroupId.HasValue) || ((se.FarmGroupId.HasValue) && (seed.FarmGroupId.HasValue) && (se.FarmGroupId == seed.FarmGroupId)))) == null)
                {
                    currentSeeds.Add(seed);
                }
                else
                {
                    string[] errName = { ((PVCe.Supply.Supply)seed).SupplyDescription.Name, seed.BotanicalSpecies.Name };

                    // Synchronization gets a warning on the seed entity; other callers get an
                    // error on the TmpName property of the seed's SupplyDescription, which is
                    // where the UI binds the name.
                    if (ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization)
                    {
                        resultAll.AddWarning(() => seed, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.Seed.%Activity%.Message.SeedUnicityError", errName);
                    }
                    else
                    {
                        resultAll.EntitiesRef[seed].PropertiesRef["SupplyDescription"].EntityChildRef[((PVCe.Supply.Supply)seed).SupplyDescription].PropertiesRef["TmpName"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.Supply.Seed.%Activity%.Message.SeedUnicityError", errName);
                    }
                }

            }
            #endregion Vérification de la saisie en double dans db dans le tableau de semences en paramètre


            // Only the first seed of each in-batch duplicate group is checked against the
            // database; the query text is rebuilt for every seed because clauses are appended per
            // seed below.
            foreach (PVCe.Supply.Seed.Seed seed in currentSeeds)
            {
                // vérification de l'unicité de la semence dans son domaine
                query = @"IF EXISTS (SELECT
                                                  PV.Seed.SeedId   
                                                  FROM PV.Seed
                                                    INNER JOIN PV.Supply  ON (PV.Supply.Id = PV.Seed.SeedId AND PV.Supply.DomainId = PV.Seed.DomainId)
                                                    INNER JOIN PV.Variety ON (PV.Seed.VarietyId = PV.Variety.VarietyId AND PV.Variety.DomainId = PV.Seed.DomainId)
                                                    INNER JOIN PV.Harvest ON (PV.Variety.VarietyId = PV.Harvest.Id AND PV.Harvest.DomainId = PV.Seed.DomainId)
                                                WHERE
                                                  PV.Supply.Name = @Name
                                                AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                                AND PV.Seed.DomainId = @DomainId ";

                // The seed's own id is excluded when no sync action runs, or in a reference sync
                // called by synchronization from a different domain; in other sync cases the
                // seed's own row counts as a match.
                if (SyncSqlQueryService.GetSyncAction() == SyncAction.None ||
                    (SyncSqlQueryService.CurrentSyncContext.SyncConcept == SyncConcept.Reference && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization && SyncSqlQueryService.CurrentSyncContext.SyncDomainId != domainId))
                {
                    query += " AND PV.Seed.SeedId <> @SeedId ";
                }

                seedResult = new BusinessResult();
                // Each seed is checked inside its own transaction scope whose option depends on
                // whether a caller connection was given; the scope is completed only when the
                // shared result is free of violations.
                TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(Lanlavik.PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect));
                using (scope)
                {
                    // connectLocal is the caller connection or a new one; DisposeConnectLocal in
                    // finally releases it, given the caller connection to compare against.
                    connectLocal = Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                    try
                    {
                        if (seed != null
                    && !string.IsNullOrEmpty(((PVCe.Supply.Supply)seed).SupplyDescription.Name))
                        {
                            #region Vérification de la saisie en double dans db

                            // Uniqueness is scoped by farm group: a seed with a farm group is
                            // compared only with seeds of the same group, and one without a group
                            // only with other ungrouped seeds.
                            if (!GuidHelper.IsNullOrEmpty(seed.FarmGroupId))
                            {
                                query += " AND PV.Seed.FarmGroupId = @FarmGroupId ";
                            }
                            else
                            {
                                query += " AND PV.Seed.FarmGroupId IS NULL ";
                            }
                            query += " ) SELECT 1 ELSE SELECT 0;";

                            using (cmd = connectLocal.CreateSqlCommand(query))
                            {
                                // This condition must match the one used to add the SeedId clause,
                                // otherwise the query would reference a missing parameter or carry
                                // an unused one.
                                if (SyncSqlQueryService.GetSyncAction() == SyncAction.None ||
                                    (SyncSqlQueryService.CurrentSyncContext.SyncConcept == SyncConcept.Reference && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization && SyncSqlQueryService.CurrentSyncContext.SyncDomainId != domainId))
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SeedId", seed.Id));
                                }
                                // The name is trimmed for this lookup, so "A " and "A" are treated
                                // as the same name against stored rows.
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", ((PVCe.Supply.Supply)seed).SupplyDescription.Name.Trim(), false));
                                if (seed.FarmGroupId.HasValue)
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", seed.FarmGroupId));
                                }
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // With no botanical species, @BotanicalSpeciesId is sent with a
                                // null value; since the query uses equality, that makes the
                                // species condition match no row.
                                if (null == seed.BotanicalSpecies)
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", null));
                                }
                                else
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", seed.BotanicalSpecies.Id));
                                }

                                // A match gets the distributor message with the farm group name
                                // only when the seed has a farm group, function "43" has a
                                // resource kind other than None, and the solution customer kind is
                                // FarmAndFarmGroup; every other match gets the domain message.
                                if ((int)cmd.ExecuteScalar() > 0)
                                {
                                    // on ajoute le suffixe pour permettre de distinguer le nom du distributeur de celui du domaine
                                    if (!GuidHelper.IsNullOrEmpty(seed.FarmGroupId)
                                        && FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "43", result).FarmGroupResourceKind != FarmGroupResourceKind.None
                                        && FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.FarmAndFarmGroup)
                                    {
                                        // Reusing cmd here disposes this inner command when the
                                        // block ends; the outer using still disposes the command
                                        // it originally captured.
                                        using (cmd = connectLocal.CreateSqlCommand(queryFarmGroupName))
                                        {
                                            // initialisation paramètres
                                            cmd.Parameters.Clear();
                                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", seed.FarmGroupId));

                                            using (SqlDataReader rdr = cmd.ExecuteReader())
                                            {
                                                // If the farm group row is not found, no violation
                                                // is added for this duplicate, even though the
                                                // uniqueness query matched.
                                                if (rdr.Read())
                                                {
                                                    string[] errName = { ((PVCe.Supply.Supply)seed).SupplyDescription.Name, seed.BotanicalSpecies.Name, SqlQueryService.GetStringFromDataReader(rdr, "Name") };
                                                    string messageId = "Core.Supply.Seed.%Activity%.Message." + FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "43", result).FarmGroupResourceKind.ToString() + "SeedUnicityError";

                                                    // The message key embeds the resource kind of
                                                    // function "43", and errName carries three values:
                                                    // seed name, species name and farm group name.
                                                    if (ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization)
                                                    {
                                                        seedResult.AddWarning(() => seed, BusinessErrorKindsPV.FieldRef.Unicity, messageId, errName);
                                                    }
                                                    else
                                                    {
                                                        seedResult.EntitiesRef[seed].PropertiesRef["SupplyDescription"].EntityChildRef[((PVCe.Supply.Supply)seed).SupplyDescription].PropertiesRef["TmpName"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, messageId, errName);
                                                    }
                                                }
                                            }
                                        }// fin querystring queryfarmgroupname
                                    }
                                    else
                                    {
                                        // Domain-level duplicate: the message has only the seed
                                        // name and species name.
                                        string[] errName = { ((PVCe.Supply.Supply)seed).SupplyDescription.Name, seed.BotanicalSpecies.Name };
                                        if (ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization)
                                        {
                                            seedResult.AddWarning(() => seed, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.Seed.%Activity%.Message.DomainSeedUnicityError", errName);
                                        }
                                        else
                                        {
                                            seedResult.EntitiesRef[seed].PropertiesRef["SupplyDescription"].EntityChildRef[((PVCe.Supply.Supply)seed).SupplyDescription].PropertiesRef["TmpName"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.Supply.Seed.%Activity%.Message.DomainSeedUnicityError", errName);
                                        }
                                    }

                                }
                                #endregion
                                #region Vérification de la saisie en double si la fonction 45 est active

                                // The second check runs only when the seed passed the first, the
                                // caller asked for it, function "45" exists with a right other
                                // than None, and the seed belongs to a farm group.
                                if (!seedResult.HasViolations()
                                    && isWarningTestNeeded
                                    && null != functionManager.GetFunction("45")
                                    && functionManager.GetFunction("45").RightType != Rights.RightType.None
                                    && !GuidHelper.IsNullOrEmpty(seed.FarmGroupId))
                                {

                                    // Looks for a seed without a farm group with the same name and
                                    // species, other than this one; a hit yields a warning only,
                                    // so it does not block the seed.
                                    using (cmd = connectLocal.CreateSqlCommand(queryIsWarningTestNeeded))
                                    {
                                        // initialisation paramètres
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", ((PVCe.Supply.Supply)seed).SupplyDescription.Name, false));
                                        if (null == seed.BotanicalSpecies)
                                        {
                                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", null));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", seed.BotanicalSpecies.Id));
                                        }
                                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", ((PVCe.Supply.Supply)seed).Id));

                                        // Synchronization gets the warning on the seed entity;
                                        // other callers get a warning-level violation on TmpName,
                                        // unlike the error level used for real duplicates.
                                        if ((int)cmd.ExecuteScalar() > 0)
                                        {
                                            #region Warning si saisie d'une semence agricole (r&d) en double avec semence distributeur
                                            if (ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization)
                                            {
                                                seedResult.AddWarning(() => seed, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.Seed.Message.SeedUnicityWarning");
                                            }
                                            else
                                            {
                                                seedResult.EntitiesRef[seed].PropertiesRef["SupplyDescription"].EntityChildRef[((PVCe.Supply.Supply)seed).SupplyDescription].PropertiesRef["TmpName"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Warning, "Core.Supply.Seed.Message.SeedUnicityWarning");
                                            }

                                            #endregion Warning si saisie d'une semence agricole (r&d) en double avec semence distributeur

                                        }
                                    }



                                }
                                #endregion

                            } //fin queryString query et queryIsWarningTestNeeded



                        }
                        else
                        {
                            // A seed with no name is reported with the same unicity error as an
                            // in-batch duplicate, so an empty name never passes this check.
                            string[] errName = { ((PVCe.Supply.Supply)seed).SupplyDescription.Name, seed.BotanicalSpecies.Name };
                            if (ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronization)
                            {
                                seedResult.AddWarning(() => seed, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Supply.Seed.%Activity%.Message.SeedUnicityError", errName);
                            }
                            else
                            {
                                seedResult.EntitiesRef[seed].PropertiesRef["SupplyDescription"].EntityChildRef[((PVCe.Supply.Supply)seed).SupplyDescription].PropertiesRef["TmpName"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.Supply.Seed.%Activity%.Message.SeedUnicityError", errName);
                            }
                        }
                        // Per-seed findings are merged only when present; seedResult is new for
                        // each seed so findings from one seed never block the next seed's function
                        // "45" check.
                        if (seedResult.HasViolations())
                        {
                            resultAll.Merge(seedResult);
                        }

                        // The scope depends on the shared result, not on seedResult: unicity
                        // violations do not stop completion, but once result holds an error, from
                        // function "43" lookups or a SQL error, no later scope completes.
                        if (!result.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // SQL errors are analysed into the shared result and not rethrown, so the
                        // loop goes on with the next seed and the error surfaces after the loop.
                        new SqlDataExceptionHandlerSeed().Analyze(ex, seed, result);
                    }
                    finally
                    {
                        // Runs even after a SQL error so a locally opened connection is always
                        // released before the scope is disposed.
                        Lanlavik.PV.Common.DalTools.DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
            // Violations gathered in the shared result across all seeds are added to the returned
            // result once, after the loop.
            if (result.HasViolations())
            {
                resultAll.Merge(result);
            }

            return resultAll;
        }

        /// <summary>
        /// Makes seed names unique by renaming instead of reporting. Names already taken come from
        /// the first seed's farm group and from dbSeeds, and each new name is reserved before the
        /// next seed is handled. A null or empty collection returns an empty result before dbSeeds
        /// is checked.
        /// </summary>
        public BusinessResult SetUnicity(PVCe.Supply.Seed.SeedCollection seeds, PVCe.Supply.Seed.SeedCollection dbSeeds)
        {
            if (seeds.IsNullOrEmpty())
            {
                return new BusinessResult();
            }
            ParameterHelper.CheckNullParameter(dbSeeds, "dbSeeds");
            CommonRule commonRule = new CommonRule();
            BusinessResult resultAll = new BusinessResult();

            HashSet<string> seedNames = new HashSet<string>();
            // Only the first seed's farm group is used to fetch existing names, so the batch is
            // treated as belonging to one farm group; without one, the set starts empty.
            if (!seeds.First().FarmGroupId.IsNullOrEmpty())
            {
                BusinessResult<HashSet<string>> result = SeedHelperService.GetSeedNames(new HashSet<Guid> { seeds.First().FarmGroupId.Value });
                resultAll.Merge(result);
                seedNames = result.Value;
            }
            // Names of the given database seeds are added to the set whether or not the farm group
            // lookup ran.
            seedNames.UnionWith(dbSeeds.Select(item => item.SupplyDescription.Name));

            foreach (PVCe.Supply.Seed.Seed seed in seeds)
            {
                // Each chosen name is added to the set right away, so two seeds with the same name
                // in one batch receive different names. For example, with "A" already taken, the
                // first seed named "A" gets whatever FindAvailableName returns, and the second
                // seed named "A" must avoid that result as well.
                seed.SupplyDescription.Name = commonRule.FindAvailableName(seed.SupplyDescription.Name, seedNames);
                seedNames.Add(seed.SupplyDescription.Name);
            }
            return resultAll;
        }

        #endregion SupplyRuleService
    }
}
