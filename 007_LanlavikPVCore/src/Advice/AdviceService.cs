using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Advice;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Advice
{
    /// <summary>
    /// Service class for Advice Management. (DM and DAL)
    /// </summary>
    public partial class AdviceService : ServiceBase, IAdviceService
    {
        /// <summary>
        /// Get the advices according to the filter.
        /// </summary>
        /// <param name="adviceFilter">Advice filter.</param>
        /// <param name="businessResult">Specify if the operation has success.</param>
        /// <returns>The collection of advices. Can be null.</returns>
        public AdviceCollection GetAdvices(AdviceFilter adviceFilter, out BusinessResult businessResult)
        {
            // adviceFilter itself must not be null, or reading its properties throws before any
            // check.
            ParameterHelper.CheckNullParameter(adviceFilter.DefaultFilterSettings, "adviceFilter.DefaultFilterSettings");
            ParameterHelper.CheckNullParameter(adviceFilter.AdviceInfoLevel, "adviceFilter.AdviceInfoLevel");

            businessResult = new BusinessResult();

            // Recherche si conseil(s) existant(s)
            BusinessResult<AdviceCollection> result = AdviceDalService.LoadAdvices(adviceFilter);
            // Load errors are copied into the returned result; on failure an empty collection is
            // returned, not null.
            businessResult.Merge(result);
            
            if (!businessResult.IsSuccess)
            {
                return new AdviceCollection();
            }
            
            FunctionManager functionManagerBase = ComputeRightDalService.GetFunctions(businessResult: businessResult);
            // For kind Other an advice is created only when none exists yet.
            if (result.Value.Count == 0 && adviceFilter.AdviceKind == AdviceKind.Other) // Cas du KC
            {
                // Pas de conseil pour le couple domaine/ferme.Le service initialise un nouveau conseil.
                CreateAdvice(adviceFilter, businessResult, result.Value);
            }
            else if (FunctionManagerServerHelper.IsRightTypeCreation(functionManagerBase, "130") && adviceFilter.AdviceKind != AdviceKind.Other) // Cas du STICS/CP                                     
            {
                // For other kinds, right "130" with creation rights is needed; an advice is
                // created when none exists, or when the only one belongs to another harvest year.
                if (result.Value.Count == 0 || (result.Value.Count == 1 && result.Value[0].HarvestYearId != adviceFilter.DefaultFilterSettings.HarvestYearId))
                {
                    CreateAdvice(adviceFilter, businessResult, result.Value);
                }
            }

            // A created advice has been added to this collection, so the caller gets it back with
            // the loaded ones.
            return result.Value;
        }

        /// <summary>
        /// Creates a new advice.
        /// </summary>
        /// <param name="adviceFilter">Advice filter.</param>
        /// <param name="businessResult">Specify if the operation has success.</param>
        /// <param name="advices">Advices</param>
        private static void CreateAdvice(AdviceFilter adviceFilter, BusinessResult businessResult, AdviceCollection advices)
        {
            // Applies the defaults of InitializeNewAdvice, which reads the first farm of the
            // filter settings.
            Common.Advice.Advice advice = AdviceRuleService.InitializeNewAdvice(adviceFilter.DefaultFilterSettings, adviceFilter.AdviceInfoLevel, adviceFilter.AdviceKind, businessResult);

            // Stops before saving if initialization recorded any violation.
            if (businessResult.HasViolations())
            {
                return;
            }

            // Sauvegarde du conseil en base de données.
            advices.Add(advice);
            // The save uses a fresh filter carrying only the info level, so the advice kind of the
            // search is not passed on.
            AdviceFilter newAdviceFilter = new AdviceFilter();
            newAdviceFilter.AdviceInfoLevel = adviceFilter.AdviceInfoLevel;
            AdviceCollection adviceCollection = new AdviceCollection();
            adviceCollection.Add(advice);
            AdviceDalService.AddAdvices(newAdviceFilter, adviceCollection, businessResult);
        }
    }
}
