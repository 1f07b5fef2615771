using Lanlavik.Data;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    using ExternalThird = Lanlavik.PV.Common.Third.ExternalThird.ExternalThird;

    /// <summary>
    /// Class describing the service for managing third party external entities.
    /// </summary>
    public class InputExternalThirdService : ServiceBase, IInputExternalThirdService
    {
        /// <summary>
        /// Add an external third to the database, optionally checking its unicity first.
        /// </summary>
        public void AddExternalThird(ExternalThird externalThird, ExternalThirdFilter externalThirdFilter, bool checkUnicity, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThird, "externalThird");
            // Null checks throw before businessResult is assigned, so callers never see an out
            // value from a rejected call.
            ParameterHelper.CheckNullParameter(externalThird, "externalThirdFilter");
            
            businessResult = new BusinessResult();

            // The entity is wrapped in a collection because the DAL call below takes collections;
            // this one reaches the database, the unicity check gets its own.
            ExternalThirdCollection externalThirdCollection = new ExternalThirdCollection();
            externalThirdCollection.Add(externalThird);

            // With checkUnicity false no rule check runs at all, and the DAL call below always
            // executes.
            if (checkUnicity)
            {
                ExternalThirdRuleService externalThirdRuleService = new ExternalThirdRuleService();
                ExternalThirdCollection externalThirdUnicityCollection = new ExternalThirdCollection();
                externalThirdUnicityCollection.Add(externalThird);
                externalThirdRuleService.CheckUnicity(externalThirdUnicityCollection, businessResult);
            }

            // Any violation from the unicity check leaves the database untouched; the caller reads
            // the reasons from businessResult.
            if (!businessResult.HasViolations())
            {
                ExternalThirdDalService.AddExternalThirds(externalThirdCollection, externalThirdFilter, businessResult);
            }
        }

        /// <summary>
        /// Load a collection of ExternalThird from the database with a filter and a required info level.
        /// </summary>
        /// <param name="externalThirdFilter">ExternalThird filter.</param>
        /// <param name="externalThirdInfoLevels">Required information levels (parcels, animals, animal owners, etc.).</param>
        /// <param name="businessResult">BusinessResult containing errors and violations.</param>
        /// <returns>Collection of External Thirds.</returns>
        public ExternalThirdCollection LoadExternalThirds(ExternalThirdFilter externalThirdFilter, ExternalThirdInfoLevels externalThirdInfoLevels, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirdFilter, "externalThirdFilter");
            ParameterHelper.CheckNullParameter(externalThirdFilter.DefaultFilterSettings, "externalThirdFilter.DefaultFilterSettings");

            businessResult = new BusinessResult();

            return ExternalThirdDalService.LoadExternalThirds(externalThirdFilter, externalThirdInfoLevels, businessResult);
        }

        /// <summary>
        /// Update a collection of External Thirds to database.
        /// </summary>
        /// <param name="externalThird">External Third to update.</param>
        /// <param name="externalThirdInfoLevels">Identify the tables to update. Only one level of description is accepted.</param>
        /// <param name="businessResult">BusinessResult containing errors and violations.</param>
        public void UpdateExternalThird(ExternalThird externalThird, ExternalThirdFilter externalThirdFilter, ExternalThirdInfoLevels externalThirdInfoLevels, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThird, "externalThird");
            // Both null checks run before businessResult is assigned, so a rejection gives the
            // caller no out value.
            ParameterHelper.CheckNullParameter(externalThird, "externalThirdFilter");

            ExternalThirdCollection externalThirdCollection = new ExternalThirdCollection();
            businessResult = new BusinessResult();

            externalThirdCollection.Add(externalThird);

            ExternalThirdRuleService externalThirdRuleService = new ExternalThirdRuleService();
            // The full rule check runs on every update, unlike the add, where only unicity is
            // checked and only on request.
            externalThirdRuleService.CheckExternalThirds(externalThirdCollection, businessResult);

            // Violations from the rule check stop the update, so a partial update of invalid data
            // never reaches the DAL.
            if (!businessResult.HasViolations())
            {
                // The info levels are handed straight to the DAL; they decide which tables are
                // written.
                ExternalThirdDalService.UpdateExternalThirds(externalThirdCollection, externalThirdFilter, externalThirdInfoLevels, businessResult);
            }
        }

        /// <summary>
        /// Delete a list of ExternalThird from the database with given ids, taking into account the scope.
        /// </summary>
        /// <param name="externalThirdIds">List of ExternalThird ids to delete.</param>
        /// <param name="externalThirdFilter">ExternalThird filter.</param>
        /// <param name="businessResult">BusinessResult containing errors and violations.</param>
        public void DeleteExternalThirds(List<Guid> externalThirdIds, ExternalThirdFilter externalThirdFilter, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(externalThirdIds, "externalThirdIds");
            ParameterHelper.CheckNullParameter(externalThirdIds, "externalThirdFilter");

            businessResult = new BusinessResult();

            ExternalThirdDalService externalThirdDalService = new ExternalThirdDalService();
            // DeleteScope.All is fixed here, so callers cannot narrow what a delete removes.
            externalThirdDalService.DeleteExternalThirds(externalThirdIds, externalThirdFilter, Common.DeleteScope.All, businessResult);
        }

        /// <summary>
        /// Implementation of IResourceLoad interface (used for synchronization of external third mobility concept).
        /// </summary>
        /// <param name="filter">filter used to load data from PVBase.</param>
        /// <returns>Business result.</returns>
        public BusinessResult<List<ExternalThird>> LoadData(ExternalThirdFilter filter)
        {
            // The out result from the load is merged below, so load errors reach the
            // synchronization caller with the loaded list.
            BusinessResult thirdBusinessResult;
            var resultLoad = new BusinessResult<List<ExternalThird>>()
            {
                Value = LoadExternalThirds(filter, filter.ExternalThirdInfoLevel, out thirdBusinessResult),
            };

            resultLoad.Merge(thirdBusinessResult);

            return resultLoad;
        }

        /// <summary>
        /// Implementation of IMerger interface (used for synchronization of external third mobility concept).
        /// </summary>
        /// <param name="entities">entities to update in PVBase.</param>
        /// <returns>Business result.</returns>
        public BusinessResult MergeData(List<ExternalThird> entities, ExternalThirdFilter filter)
        {
            // A null or empty entity list returns null rather than an empty result, so callers
            // must allow for null.
            BusinessResult resultBusiness = null;

            if (entities.IsNullOrEmpty())
            {
                return resultBusiness;
            }

            resultBusiness = new BusinessResult();

            // Merging is an update through the DAL only, with no rule check, unlike
            // UpdateExternalThird.
            ExternalThirdDalService.UpdateExternalThirds(new ExternalThirdCollection(entities), filter, filter.ExternalThirdInfoLevel, resultBusiness);

            return resultBusiness;
        }
    }
}
