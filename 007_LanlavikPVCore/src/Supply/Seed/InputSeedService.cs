using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Service permettant de gérer les semences/fournitures
	/// <para></para>
	/// <para>
	/// Classe associée : <see cref="IInputSeedService"/>
	/// </para>
	/// <para></para>
    /// </summary>
    public class InputSeedService : ServiceBase, IInputSeedService
    {
        /// <summary>
        /// Ajoute une semence/fourniture
        /// </summary>
        /// <remarks>
        /// <para>
        /// Les tables suivantes sont accédées par cette méthode, pour un appel
        /// comportant toutes les options supplémentaires :
        /// </para>
        /// <para>
        /// Tables en lecture seule : IV,C,UF,SF,SK,ST,SAS,SV,IV1.
        /// </para>
        /// <para>
        /// Tables en lecture et écriture : S,HS,TT,TK,Hb,H,PH,V,BS.
        /// </para>
        /// <para>
        /// Tables en écriture seule : EB,ST1.
        /// </para>
        // ReSharper disable once CommentTypo
        /// </remarks>
        /// <param name="seed">La semence/fourniture à ajouter.</param>
        /// <param name="isWarningTestNeeded">Indique si les tests de warning doivent être effectués.</param>
        /// <param name="varietyId">L'id de la variété.</param>
        /// <returns>Le résultat de l'opération</returns>
        public BusinessResult AddSeed(Lanlavik.PV.Common.Supply.Seed.Seed seed, bool isWarningTestNeeded, out Guid varietyId)
        {
            // This null check runs before the seed is wrapped in a collection; UpdateSeed has no
            // such check.
            ParameterHelper.CheckNullParameter(seed, "seed");

            var mainCollection = new SeedCollection();
            // varietyId stays Guid.Empty when the rule check reports violations and nothing is
            // written.
            varietyId = Guid.Empty;
            mainCollection.Add(seed);

            var ruleManager =
                    new SeedRuleService();

            // Rule violations stop the write; only a result without violations reaches the data
            // layer, and that call's result replaces the rule result.
            var businessResult = ruleManager.CheckSeeds(mainCollection, isWarningTestNeeded);

            if (!businessResult.HasViolations())
            {
                var dalManager =
                    new SeedDalService();

                businessResult = dalManager.AddSeeds(mainCollection, new SeedFilter(), null, out varietyId);
            }

            return businessResult;
        }

        /// <summary>
        /// Charge des semence/fourniture
        /// </summary>
        /// <remarks>
        /// <para>
        /// Les tables suivantes sont accédées par cette méthode, pour un appel
        /// comportant toutes les options supplémentaires :
        /// </para>
        /// <para>
        /// Tables en lecture seule : S,HS,TT,TK,Hb,H,PH,V,BS,B,V1.
        /// </para>
        // ReSharper disable once CommentTypo
        /// </remarks>
        /// <param name="seedFilter">Un filtre pour le chargement.</param>
        /// <returns>La semence/fourniture incluse dans le résultat du chargement</returns>
        public BusinessResult<SeedCollection> LoadSeeds(SeedFilter seedFilter)
        {
            ParameterHelper.CheckNullParameter(seedFilter, "seedFilter");

            // The static data-layer call is given a null connection.
            return SeedDalService.LoadSeeds(seedFilter, null);
        }

        /// <summary>
        /// Mise à jour d'une semence/fourniture
        /// </summary>
        /// <remarks>
        /// <para>
        /// Les tables suivantes sont accédées par cette méthode, pour un appel
        /// comportant toutes les options supplémentaires :
        /// </para>
        /// <para>
        /// Tables en lecture seule : C,IV,IV1,UF,SF,SK,ST,SAS,PH,SV.
        /// </para>
        /// <para>
        /// Tables en lecture et écriture : S,EB,HS,TT,TK,V,H,Hb,ST1.
        /// </para>
        // ReSharper disable once CommentTypo
        /// </remarks>
        /// <param name="seed">La semence/fourniture à modifier.</param>
        /// <param name="isWarningTestNeeded">Indique si les tests de warning doivent être effectués.</param>
        /// <returns>Le résultat de l'opération</returns>
        public BusinessResult UpdateSeed(Lanlavik.PV.Common.Supply.Seed.Seed seed, bool isWarningTestNeeded)
        {
            // No null check: a null seed goes into the collection and reaches the rule service as
            // it is.
            var mainCollection = new SeedCollection {seed };

            var ruleManager = new SeedRuleService();

            var businessResult = ruleManager.CheckSeeds(mainCollection, isWarningTestNeeded);

            if (!businessResult.HasViolations())
            {
                var dalManager = new SeedDalService();

                businessResult = dalManager.UpdateSeeds(mainCollection, new SeedFilter(), null);

            }

            return businessResult;
        }

        /// <summary>
        /// La suppression d'une semence/fourniture
        /// </summary>
        /// <remarks>
        /// <para>
        /// Les tables suivantes sont accédées par cette méthode, pour un appel
        /// comportant toutes les options supplémentaires :
        /// </para>
        /// <para>
        /// Tables en lecture et écriture : S,HS,TT,TK,H,Hb,V,BS,EB,SE,ST1,PC1.
        /// </para>
        /// <para>
        /// Tables en lecture seule : SF,TR,FY,PC,PE2,ES,E,EAW,CS,CSh,PTp,PT,CSt,CP,CPT,MSEL,CLNP,PEN,CL,GC,
        /// MGC,CLV,CCLP,OSAGEV,OSAV.
        /// </para>
        // ReSharper disable once CommentTypo
        /// </remarks>
        /// <param name="seedIds">Identifiants des semence/fourniture à supprimer</param>
        /// <returns>Le résultat de l'opération</returns>
        public BusinessResult DeleteSeeds(List<Guid> seedIds)
        {
            ParameterHelper.CheckNullParameter(seedIds, "seedIds");
            var dalManager = new SeedDalService();

            // DeleteScope.All is passed with no rule check beforehand, so every delete check is
            // left to the data layer.
            return dalManager.DeleteSeeds(seedIds, DeleteScope.All, new SeedFilter(), null);
        }

        /// <summary>
        /// Charge les données selon le filtre fourni
        /// </summary>
        /// <param name="filter">Le filtre à utiliser</param>
        /// <returns>L'Information retournées (<see cref="BusinessResult"/>)</returns>
        public BusinessResult<List<Lanlavik.PV.Common.Supply.Seed.Seed>> LoadData(SeedFilter filter)
        {
            var returnValue = new BusinessResult<List<Lanlavik.PV.Common.Supply.Seed.Seed>>();
            var seedCollection = this.LoadSeeds(filter);

            returnValue.Merge(seedCollection);
            // The value is copied only on success; on failure the messages are merged and Value
            // keeps its default.
            if (returnValue.IsSuccess)
            {
                returnValue.Value = seedCollection.Value;
            }

            return returnValue;
        }

        /// <summary>
        /// Fusion des semences
        /// </summary>
        /// <param name="entities">Collection des entités</param>
        /// <param name="filter">Filtre des entités</param>
        /// <returns>L'Information retournées (<see cref="BusinessResult"/>)</returns>
        public BusinessResult MergeData(List<Lanlavik.PV.Common.Supply.Seed.Seed> entities, SeedFilter filter)
        {
            // Null or empty input returns null, not an empty BusinessResult, so callers must
            // handle a null result.
            BusinessResult businessResult = null;
            var ruleManager = new SeedRuleService();

            if (entities.IsNullOrEmpty()) return businessResult;

            businessResult = new BusinessResult();

            // We check the unicity of each entity in the collection, considering other entities of the collection are saved.
            var unicityResult = ruleManager.CheckUnicity(new SeedCollection(entities), false);

            // When unicity violations are the only violations, they are resolved with SetUnicity
            // instead of being returned. Other violations are merged, and they block the update
            // below.
            if (!unicityResult.AllViolations(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty() // res does not have exactly which entities might be generating issues.
                && unicityResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty()) // There are no other issues than unicity
            {
                // Each EntityRef must carry a Guid under the "Id" key, or this cast throws.
                var idsEntitiesWithUnicityIssues = new HashSet<Guid>(from EntityRef item in unicityResult.EntitiesRef select (Guid)item.IdEntity["Id"]);

                // We consider issues on the entity.
                var seedsToRetest = new SeedCollection(entities.Where(seed => idsEntitiesWithUnicityIssues.Contains(seed.Id)));

                // Only the seeds in conflict are changed, checked against the whole batch, so a
                // value set for one seed does not collide with another in the batch.
                var res = ruleManager.SetUnicity(seedsToRetest, new SeedCollection(entities));
                businessResult.Merge(res);
            }
            else if (!unicityResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity).IsNullOrEmpty())
            {
                businessResult.Merge(unicityResult);
            }

            if (businessResult.IsSuccess)
            {
                // The update runs only when the business result is still a success, whether or not
                // unicity had to be resolved first.
                var mrgeResult = new SeedDalService().UpdateSeeds(new SeedCollection(entities), filter, null);
                businessResult.Merge(mrgeResult);
            }

            return businessResult;
        }
    }
}
