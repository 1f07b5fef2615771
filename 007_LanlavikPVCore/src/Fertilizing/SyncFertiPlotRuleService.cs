/*
 * Builds the localized text that describes a ferti plot in a synchronization message. It takes the
 * resource string for the message id and fills its single placeholder with the plot name, adding
 * the harvest year and the farm name when each can be loaded through the lookup caches. The four
 * branches pick the label from whichever of the two lookups returned a value.
 */
using System.Data;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Rules;
using System.Globalization;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class SyncFertiPlotRuleService : SyncRuleService<FertiPlot, SyncFertiPlotMessageParameters>
    {
        /// <summary>
        /// Construit le message envoyé via le protocole de synchrnisation.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="syncMessageParameters"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        protected override string GetSyncMessage(FertiPlot entity, SyncFertiPlotMessageParameters syncMessageParameters,
            Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "fertiPlot");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            // A null message id is rejected before the resource lookup at the next step.
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            string message = string.Empty;

            LookupFarm farm = null;
            LookupHarvestYear harvestYear = null;
            // The resource is used as a composite format string whose {0} receives the plot label
            // built below.
            string defaultMessage = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Both lookups go through per-type lookup caches and may return null; each null is
            // handled by the branches below rather than stopping the message.
            farm = LoadThirdService.GetFarm(entity.FertiPlotDescription.FarmId, GetLookupCache<LookupFarm>(), connect, businessResult);
            harvestYear = LoadListService.GetHarvestYear(entity.FertiPlotDescription.HarvestYearId, GetLookupCache<LookupHarvestYear>(), connect, businessResult);
            if (farm != null && harvestYear != null)
            {
                // Example: plot "North", year 2021, farm "Farm A" gives the label "North (2021 -
                // Farm A)".
                message = string.Format(CultureInfo.CurrentCulture, defaultMessage, entity.FertiPlotDescription.Name + " (" + harvestYear.YearId.ToString(CultureInfo.CurrentCulture) + " - " + farm.Name + ")");
            }
            else if (farm != null)
            {
                message = string.Format(CultureInfo.CurrentCulture, defaultMessage, entity.FertiPlotDescription.Name + " (" + farm.Name + ")");
            }
            else if (harvestYear != null)
            {
                // Reached when the farm did not load but the year did; the label then carries only the year.
                message = string.Format(CultureInfo.CurrentCulture, defaultMessage, entity.FertiPlotDescription.Name + " (" + harvestYear.YearId.ToString(CultureInfo.CurrentCulture) + ")");
            }
            else
            {
                // Neither lookup returned a value, so only the bare plot name fills the
                // placeholder.
                message = string.Format(CultureInfo.CurrentCulture, defaultMessage, entity.FertiPlotDescription.Name);
            }

            return message;
        }
    }
}
