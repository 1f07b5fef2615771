/*
 * Exposes farm-labor operations (add, load one or many, update, delete, bulk merge, and a
 * piece-work query) by joining rule checks in FarmLaborRuleService and PVUserRuleService to
 * persistence in FarmLaborDalService. Each write first validates, then calls the DAL only if no
 * violations were recorded. Single items are wrapped in a one-element FarmLaborCollection or id
 * list so the collection-based rule and DAL calls can be reused. Outcomes travel back through
 * BusinessResult objects, which are either passed into callees to fill, merged from their return
 * values, or replaced outright.
 */
namespace Lanlavik.PV.Core.Third.FarmLabor
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common = Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Third.FarmLabor;
    using Lanlavik.PV.Core.Third;
    
    /// <include file="C:/Users/user/Code/PV_Opera/Engine/PV.Core.Contracts/Third/FarmLabor/IInputFarmLaborService.xml" path='//Doc/Type[@FullName="Lanlavik.PV.Core.Third.FarmLabor.IInputFarmLaborService"]/*' />
    public class InputFarmLaborService : ServiceBase, IInputFarmLaborService
    {
        /// <summary>
        /// Adds the farm labor.
        /// </summary>
        /// <param name="farmLabor">Farm labor.</param>
        /// <param name="businessResult">Business result.</param>
        /// <exception refid="PVException" />
        /// <exception refid="DBException" />
        /// <exception refid="Fault" />
        public void AddFarmLabor(Common.Third.FarmLabor.FarmLabor farmLabor, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLabor, "farmLabor");

            businessResult = new BusinessResult();

            // A one-item collection lets the collection-based rule check and the DAL add serve a
            // single farm labor.
            FarmLaborCollection farmLabors = new FarmLaborCollection();
            farmLabors.Add(farmLabor);
            
            // Rule violations are written into businessResult, which the HasViolations test below
            // reads to decide whether the insert runs.
            new FarmLaborRuleService().CheckFarmLabors(farmLabors, businessResult);
            // The insert always uses the RoleRef info level, whatever the caller's object holds.
            FarmLaborFilter farmLaborFilter = new FarmLaborFilter { FarmLaborInfoLevels = FarmLaborInfoLevels.RoleRef };

            if (!businessResult.HasViolations())
            {                
                // The DAL records its own outcome in the same businessResult, so the caller sees
                // rule and storage results together.
                new FarmLaborDalService().AddFarmLabors(farmLaborFilter, farmLabors, businessResult);
            }
        }
        
        /// <summary>
        /// Loads the farm labor.
        /// </summary>
        /// <param name="farmLaborId">Farm labor id.</param>
        /// <param name="farmLaborInfoLevel">Farm labor info level.</param>
        /// <param name="businessResult">Business result.</param>
		/// <exception refid="PVException" />
        /// <exception refid="DBException" />
        /// <exception refid="Fault" />
        public Common.Third.FarmLabor.FarmLabor LoadFarmLabor(Guid farmLaborId, FarmLaborInfoLevels farmLaborInfoLevel, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            List<Guid> listIdsFarmLabors = new List<Guid>();
            listIdsFarmLabors.Add(farmLaborId);

            // LoadAll with RespectThreshold off asks for the full entity at the requested info
            // level for this one id.
            FarmLaborFilter farmLaborFilter = new FarmLaborFilter
                                                  {
                                                      LoadingLevel = LoadingLevel.LoadAll,
                                                      FarmLaborInfoLevels = farmLaborInfoLevel,
                                                      RespectThreshold = false
                                                  };

            FarmLaborCollection farmLabors = new FarmLaborDalService().LoadFarmLabors(farmLaborFilter, listIdsFarmLabors, businessResult);

            // Three outcomes: a null or empty result gives null, exactly one item returns it, and
            // more than one (for example a count of 2) returns a freshly constructed FarmLabor
            // rather than either match.
            if (farmLabors != null && farmLabors.Count > 0)
            {
                if (farmLabors.Count == 1)
                {
                    return farmLabors[0];
                }
                else
                {
                    return new Common.Third.FarmLabor.FarmLabor();
                }
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Lists the farm labors.
        /// </summary>
        /// <param name="farmLaborFilter">Farm labor filter.</param>
        /// <exception refid="PVException" />
        /// <exception refid="DBException" /> 
        /// <exception refid="Fault" />
        public BusinessResult<FarmLaborCollection> LoadFarmLabors(FarmLaborFilter farmLaborFilter)
        {
            ParameterHelper.CheckNullParameter(farmLaborFilter, "farmLaborFilter");
            
            BusinessResult businessResult = new BusinessResult();
            // Unlike LoadFarmLabor, null is passed for the id list, so only the filter drives what
            // the DAL selects.
            FarmLaborCollection farmLaborCollection = new FarmLaborDalService().LoadFarmLabors(farmLaborFilter, null, businessResult);

            BusinessResult<FarmLaborCollection> rbFarmLabors = new BusinessResult<FarmLaborCollection>();

            // Violations are merged in, and Value is set even when some were recorded; LoadData is
            // the caller that gates on success.
            rbFarmLabors.Merge(businessResult);
            rbFarmLabors.Value = farmLaborCollection;
            return rbFarmLabors;
        }

        /// <summary>
        /// Updates the farm labor.
        /// </summary>
        /// <param name="farmLabor">Farm labor.</param>
        /// <param name="farmLaborInfoLevel">Farm labor info level.</param>
		/// <exception refid="PVException" />
        /// <exception refid="DBException" /> 
        /// <exception refid="Fault" />
        public BusinessResult UpdateFarmLabor(Common.Third.FarmLabor.FarmLabor farmLabor, FarmLaborInfoLevels farmLaborInfoLevel)
        {
            ParameterHelper.CheckNullParameter(farmLabor, "farmLabor");
            ParameterHelper.CheckNullParameter(farmLaborInfoLevel, "farmLaborInfoLevel");

            BusinessResult businessResult = new BusinessResult();

            FarmLaborFilter farmLaborFilter = new FarmLaborFilter { FarmLaborInfoLevels = farmLaborInfoLevel };

			FarmLaborCollection farmLabors = new FarmLaborCollection();
			farmLabors.Add(farmLabor);
            
            // Rule violations and, below, role violations collect in one result, so either kind
            // blocks the update.
            new FarmLaborRuleService().CheckFarmLabors(farmLabors, businessResult);
			
            // Bitwise test: the role check runs whenever RoleRef is among the requested flags,
            // even when other flags are combined with it.
            if ((farmLaborInfoLevel & FarmLaborInfoLevels.RoleRef) == FarmLaborInfoLevels.RoleRef)
            {
                // Vérification des rôles
                PVUserRuleService userRuleService = new PVUserRuleService();
                userRuleService.CheckUserRoles(farmLabor, null, businessResult);
            }

            if (!businessResult.HasViolations())
            {
                // Met à jour les données sur le serveur
                businessResult.Merge(new FarmLaborDalService().UpdateFarmLabors(farmLaborFilter, farmLabors));
            }

            return businessResult;
        }

        /// <summary>
        /// Deletes the farm labors.
        /// </summary>
        /// <param name="farmLaborIds">Farm labor ids.</param>
        /// <param name="checkLastAdministrator">Check last administrator.</param>
        /// <param name="businessResult">Business result.</param>
        /// <exception refid="PVException" />
        /// <exception refid="DBException" /> 
        public void DeleteFarmLabors(List<Guid> farmLaborIds, bool checkLastAdministrator, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLaborIds, "farmLaborIds");

            businessResult = new BusinessResult();
            // When requested, businessResult is replaced by the rule service's returned result
            // rather than merged into, so the fresh instance above is discarded in that case.
            if (checkLastAdministrator)
            {
                // Vérification du dernier administrateur
                businessResult = new PVUserRuleService().CheckLastAdministrator(farmLaborIds, null);
            }
            
            if (!businessResult.HasViolations())
            {
                // An empty filter with RemoveFromChildChildren scope is used; the DAL writes its
                // outcome into the same businessResult the caller receives.
                new FarmLaborDalService().DeleteFarmLabors(new FarmLaborFilter(), farmLaborIds, Common.DeleteScope.RemoveFromChildChildren, businessResult);
            }
        }

        #region ILoader<FarmLabor,FarmLaborFilter> members

        /// <summary>
        /// Adapts LoadFarmLabors to a loader contract whose result value is a list of FarmLabor.
        /// </summary>
        public BusinessResult<List<Common.Third.FarmLabor.FarmLabor>> LoadData(FarmLaborFilter filter)
        {
            BusinessResult<List<Common.Third.FarmLabor.FarmLabor>> businessResult = new BusinessResult<List<Common.Third.FarmLabor.FarmLabor>>();

            BusinessResult<FarmLaborCollection> loadFarmLabors = this.LoadFarmLabors(filter);
            businessResult.Merge(loadFarmLabors);

            // The loaded collection is copied only on success; with violations the caller gets
            // them and no value.
            if (businessResult.IsSuccess)
            {
                businessResult.Value = loadFarmLabors.Value;
            }

            return businessResult;
        }

        #endregion

        #region IMerger<FarmLabor,FarmLaborFilter> members

        /// <summary>
        /// Checks uniqueness across the whole batch, tolerates pure entity-level duplicates by
        /// marking them, and otherwise updates every entity in one DAL call.
        /// </summary>
        public BusinessResult MergeData(List<Common.Third.FarmLabor.FarmLabor> entities, FarmLaborFilter filter)
        {
            BusinessResult businessResult = new BusinessResult();

            FarmLaborRuleService farmLaborRuleService = new FarmLaborRuleService();

            // Null or empty input returns an empty result and never reaches the DAL.
            if (EnumerableHelper.IsNullOrEmpty<Common.Third.FarmLabor.FarmLabor>(entities))
            {
                return businessResult;
            }

            BusinessResult unicityResult = farmLaborRuleService.CheckUnicity(new FarmLaborCollection(entities));

            // First case: the only violations are EntityRef.Unicity ones; they are handled by
            // marking the offending entities instead of being reported.
            if (!EnumerableHelper.IsNullOrEmpty<Lanlavik.Data.Internal.BusinessViolation>(unicityResult.AllViolations(BusinessErrorKindsPV.EntityRef.Unicity))
                && EnumerableHelper.IsNullOrEmpty<Lanlavik.Data.Internal.BusinessViolation>(unicityResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.Unicity)))
            {
                // Each violating entity's "Id" must be a boxed Guid or Cast throws; the set then
                // picks those entities out of the input list.
                var entitiesIds = new HashSet<Guid>(unicityResult.EntitiesRef.Select(item => (object)item.IdEntity["Id"]).Cast<Guid>());
                //Définition de l'unicité pour les salariés prêtés
                FarmLaborCollection entitiesFiltered = new FarmLaborCollection(entities.Where(fl => entitiesIds.Contains(fl.Id)));
                // The unicity violations are not merged into businessResult, so the update below
                // still runs for the whole list.
                farmLaborRuleService.SetUnicity(entitiesFiltered);
            }
            else if (!EnumerableHelper
                .IsNullOrEmpty<Lanlavik.Data.Internal.BusinessViolation>(unicityResult.AllViolationsExcept(BusinessErrorKindsPV.FieldRef.Unicity)))
            {
                // Si il y a d'autres violations que l'unicité, on retourne les erreurs pour ces violations
                businessResult.Merge(unicityResult);
            }

            // Only the merged non-unicity violations can make this false; on success all input
            // entities are updated, not just the filtered ones.
            if (businessResult.IsSuccess)
            {
                // Met à jour les données sur le serveur
                businessResult.Merge(new FarmLaborDalService().UpdateFarmLabors(filter, new FarmLaborCollection(entities)));
            }

            return businessResult;
        }

        #endregion

        /// <inheritdoc />
        public bool HasActionsWithPieceWorkOperation(Engine.Printing.DalFilters.FarmLaborReportFilter filter,
            out BusinessResult businessResult)
        {
            // The static DAL query receives this result to fill, with null as its second argument,
            // and its boolean answer is returned as is.
            businessResult = new BusinessResult();
            return Core.Action.ActionDalService.HasActionsWithPieceWorkOperationForFarmLabors(filter, null!,
                businessResult);
        }

    }
}
