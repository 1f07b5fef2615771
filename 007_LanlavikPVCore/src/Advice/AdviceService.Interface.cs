using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Advice
{
    /// <summary>
    /// Service class for Advice Management. (DM and DAL)
    /// </summary>
    public partial class AdviceService
    {
        /// <summary>
        /// Save advices.
        /// </summary>
        /// <param name="advices">Advices.</param>
        /// <param name="adviceInfoLevel">High-level structure kinds to load (delegated to Root-service)</param>
        /// <returns>Specify if the operation has success.</returns>
        public BusinessResult UpdateAdvice(AdviceCollection advices, AdviceInfoLevel adviceInfoLevel)
        {
            // The info level is passed on so the save covers the same structure kinds as the load.
            ParameterHelper.CheckNullParameter(advices, "advices");
            ParameterHelper.CheckNullParameter(adviceInfoLevel, "adviceInfoLevel");

            BusinessResult businessResult = new BusinessResult();
            AdviceFilter adviceFilter = new AdviceFilter();
            adviceFilter.AdviceInfoLevel = adviceInfoLevel;
            AdviceDalService.UpdateAdvices(adviceFilter, advices, businessResult);
            return businessResult;
        }

        /// <summary>
        /// Save advices.
        /// </summary>
        /// <param name="advices">Advices.</param>
        /// <param name="adviceInfoLevel">High-level structure kinds to load (delegated to Root-service)</param>
        /// <param name="adviceKind">Advice kind</param>
        /// <param name="businessResult">Specify if the operation has success.</param>
        public void AddAdvice(AdviceCollection advices, AdviceInfoLevel adviceInfoLevel, AdviceKind adviceKind, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(advices, "advices");
            ParameterHelper.CheckNullParameter(adviceInfoLevel, "adviceInfoLevel");

            businessResult = new BusinessResult();
            AdviceFilter adviceFilter = new AdviceFilter();
            adviceFilter.AdviceInfoLevel = adviceInfoLevel;
            // Unlike UpdateAdvice, the advice kind is passed to the save here.
            adviceFilter.AdviceKind = adviceKind;
            AdviceDalService.AddAdvices(adviceFilter, advices, businessResult);
        }

        /// <summary>
        /// Deletes an advice.
        /// </summary>
        /// <param name="ids">List of advice IDs.</param>
        /// <param name="businessResult">Specify if the operation has success.</param>
        public void DeleteAdvices(List<Guid> ids, out BusinessResult businessResult)
        {
            // An empty list passes this check and is handed on as is.
            ParameterHelper.CheckNullParameter(ids, "adviceIds");
            // An empty filter is passed, so deletion relies only on the given ids.
            businessResult = AdviceDalService.DeleteAdvices(new AdviceFilter(), ids);
        }

        /// <summary>
        /// Load advice.
        /// </summary>
        /// <param name="adviceFilter">Advice filter.</param>
        /// <returns>Advices loaded.</returns>
        public BusinessResult<AdviceCollection> LoadAdvices(AdviceFilter adviceFilter)
        {
            return AdviceDalService.LoadAdvices(adviceFilter);
        }

        /// <summary>Loads a collection of advices with all the available properties computed.</summary>        
        /// <param name="filter">The configuration of the advices to retrieve.</param>
        public BusinessResult<AdviceCollection> LoadAdvicesWithCalculatedProperties(AdviceFilter filter)
        {
            return AdviceDalService.LoadAdvicesWithCalculatedProperties(filter, null);
        }

        /// <summary>
        /// Marks all undeleted advices as to be updated.
        /// </summary>
        /// <returns>Tells if the operation succeeded</returns>
        public BusinessResult MarkAdvicesToUpdate()
        {
            // Marks every advice that is not deleted, across the whole table, with no filter.
            return AdviceDalService.MarkAdvicesToUpdate();
        }

        /// <summary>
        /// Invalidates the given OAD, for the given thirds, for the given harvest year.
        /// Must be used before validating a OAD, so that all previously validated OADs and their consequences are invalidates.
        /// </summary>
        public BusinessResult InvalidateOAD(Guid commandOad, List<Guid> thirdIds, Guid harvestYearId)
        {
            // Call this before validating an OAD, so earlier validations for these thirds and this
            // year are cleared first.
            return AdviceDalService.InvalidateOAD(commandOad, thirdIds, harvestYearId, null);
        }
    }
}
