/*
 * Service operations for ceilings. Each operation checks its arguments and then delegates storage
 * to FertiCeilingDalService, passing null as the last argument. Adds and updates first run the
 * name unicity rule and write only if it passes. Summaries are loaded through FertiAccessService
 * for the given plots, and only the first plot's collection is returned.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Engine.Fertilizing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    public class InputFertiCeilingService : Lanlavik.ServiceModel.ServiceBase , IInputFertiCeilingService
    {
        public BusinessResult AddFertiCeilings(FertiCeilingCollection fertiCeilings)
        {
            ParameterHelper.CheckNullParameter(fertiCeilings, "fertiCeilings");

            // The DAL result is merged into the rule result, so the caller gets a single result
            // holding both.
            BusinessResult result = FertiCeilingRuleService.CheckFertiCeilingUnicity(fertiCeilings);

            if (result.IsSuccess)
            {
                result.Merge(FertiCeilingDalService.AddFertiCeilings(fertiCeilings, null));
            }

            return result;
        }

        public BusinessResult DeleteFertiCeilings(List<Guid> ids)
        {
            ParameterHelper.CheckNullParameter(ids, "ids");

            // Deletion goes straight to the DAL; CheckFertiCeilingUsed is not called here.
            return FertiCeilingDalService.DeleteFertiCeilings(ids, null);
        }

        public BusinessResult<FertiCeilingCollection> LoadFertiCeilings(LoadingLevel loadingLevel, FertiCeilingFilter filter, FertiCeilingInfoLevel infoLevel)
        {
            ParameterHelper.CheckNullParameter(loadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(infoLevel, "infoLevel");

            // A full load level or full info level requires explicit ids in the filter.
            if (loadingLevel == LoadingLevel.Full || infoLevel == FertiCeilingInfoLevel.Full)
            {
                ParameterHelper.CheckNullParameter(filter.FertiCeilingIds, "filter.FertiCeilingIds");
            }

            return FertiCeilingDalService.LoadFertiCeilings(loadingLevel, filter, infoLevel, null);
        }

        public BusinessResult UpdateFertiCeilings(FertiCeilingCollection fertiCeilings, FertiCeilingInfoLevel infoLevel)
        {
            ParameterHelper.CheckNullParameter(fertiCeilings, "fertiCeilings");
            ParameterHelper.CheckNullParameter(infoLevel, "infoLevel");

            // The check excludes each ceiling's own Id, so renaming to an unchanged name passes.
            BusinessResult result = FertiCeilingRuleService.CheckFertiCeilingUnicity(fertiCeilings);

            if (result.IsSuccess)
            {
                result.Merge(FertiCeilingDalService.UpdateFertiCeilings(fertiCeilings, infoLevel, null));
            }

            return result;
        }

        public BusinessResult<FertiCeilingSummaryCollection> LoadFertiCeilingSummaries(FertiCeilingParameters fertiCeilingParameters)
        {
            ParameterHelper.CheckNullParameter(fertiCeilingParameters, "fertiCeilingParameters");
            ParameterHelper.CheckNullParameter(fertiCeilingParameters.PlotIds, "fertiCeilingParameters.PlotIds");
            // First() throws if PlotIds is empty.
            ParameterHelper.CheckNullParameter(fertiCeilingParameters.PlotIds.First(), "fertiCeilingParameters.PlotIds.First()");

            BusinessResult<FertiCeilingSummaryCollection> businessResult = new BusinessResult<FertiCeilingSummaryCollection>();

            //Récupère les coll des FertiCeilings par PlotIds trouvés qui corresondent au Plot concernés
            BusinessResult<Dictionary<Guid, FertiCeilingSummaryCollection>> fertiCeilingSummariesResult = FertiAccessService.LoadFertiCeilingSummaries(fertiCeilingParameters);

            businessResult.Merge(fertiCeilingSummariesResult);

            // The source result is merged first, so any of its errors make IsSuccess false and
            // Value is left unset.
            if (businessResult.IsSuccess && fertiCeilingSummariesResult != null && fertiCeilingSummariesResult.Value != null)
            {
                //Récupère la coll des FertiCeilings correspondant à la PlotId demandée
                fertiCeilingSummariesResult.Value.TryGetValue(fertiCeilingParameters.PlotIds.First(), out FertiCeilingSummaryCollection fertiCeilingSummaryCollection);
                // If the first plot id is not a key, TryGetValue yields null, so the result can
                // succeed with a null Value.
                businessResult.Value = fertiCeilingSummaryCollection;
            }

            return businessResult;
        }
    }
}
