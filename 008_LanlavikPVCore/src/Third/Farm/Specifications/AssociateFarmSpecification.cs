/*
 * Associates the chosen specifications with farms, then with those farms' plots for a harvest
 * year, from a settings dialog whose current item is an AssociateFarmSpecificationSettingsView.
 * The constructor hooks the three lookup initializers and the manager's command and save events.
 * LoadData has to run first, because it fills CurrentItem, which every handler reads. On save, the
 * farm service association runs first and fills FarmChangedIds. The plot association then runs in
 * batches with a progress window. SendUsageMetrics runs last, because it reads FarmChangedIds and
 * both timings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Lanlavik.Collections;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.Farm.Specifications
{
    /// <summary>
    /// Module d'association des spécifications aux exploitations.
    /// </summary>
    /// <seealso cref="Lanlavik.Windows.Data.UIItemModule&lt;Lanlavik.PV.Core.Third.Farm.Specifications.AssociateFarmSpecificationSettings, Lanlavik.PV.Core.Third.Farm.Specifications.AssociateFarmSpecificationSettingsView&gt;" />
    public class AssociateFarmSpecificationModule : UIItemModule<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView>
    {
        /// <summary>
        /// La description du module.
        /// </summary>
        public static readonly ObjectDescription<AssociateFarmSpecificationModule> Description =
            new ObjectDescription<AssociateFarmSpecificationModule>(ObjectScope.Process);

        /// <summary>
        /// Obtient la liste des identifiants exploitation dont les niveaux de priorités ont été modifié.
        /// </summary>
        /// <value>
        /// La liste de l'ensemble des <see cref="Guid"/> des <see cref="Farm"/> dont les niveaux de priorités ont été modifié.
        /// </value>
        public List<Guid> FarmChangedIds { get; private set; }

        /// <summary>
        /// Initialise la classe <see cref="AssociateFarmSpecificationModule"/>.
        /// </summary>
        public AssociateFarmSpecificationModule()
            : base(UIModuleBaseOptions.ValidationScopeStable)
        {
            // Each lookup field of the view gets its own initializer, so the filter is built fresh
            // each time that lookup loads.
            LookupHarvestYearModule.LookupEvents[AssociateFarmSpecificationSettingsView.HarvestYearIdProperty].Initialize += HarvestYearId_LookupInitialize;
            LookupFarmModule.LookupEvents[AssociateFarmSpecificationSettingsView.FarmIdsProperty].Initialize += FarmIds_LookupInitialize;
            LookupSpecificationModule.LookupEvents[AssociateFarmSpecificationSettingsView.SpecificationIdsProperty].Initialize += SpecificationIds_LookupInitialize;
            // The OK command is enabled or disabled here on every can-execute query, not once at
            // load.
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            Manager.SaveExecuted += Manager_SaveExecuted;
        }

        /// <summary>
        /// Charge les données relatives au paramétrage des plans d'épandages.
        /// </summary>
        /// <param name="entity">L'instance contenant les données à affecter au module.</param>
        public void LoadData(AssociateFarmSpecificationSettings entity)
        {
            // Loads the visible harvest years at Lookup level and checks the business result
            // before the entity is replaced.
            var harvestYearDataProvider = InstanceFor(LookupHarvestYearDataProvider.ApplicationDescription);
            var harvestYearFilter = new LookupHarvestYearFilter { GetOnlyVisible = true, LoadingLevel = LoadingLevel.Lookup };
            CheckBusinessResult(harvestYearDataProvider.GetEntities(harvestYearFilter));

            // A fresh settings entity becomes current, and the given entity's values are then
            // copied into CurrentItem, the view the handlers read.
            CurrentEntity = new AssociateFarmSpecificationSettings();
            CurrentItem.SetValues(entity, true);
        }

        /// <summary>
        /// Gères les pré-conditions pour activer le bouton OK.
        /// </summary>
        /// <param name="sender">Le déclencheur.</param>
        /// <param name="e">Les données de l'événement.</param>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (e.Command.Equals(UICommands.Ok))
            {
                // If CurrentItem is null, the null-conditional gives null, and GetValueOrDefault
                // turns it into false, so OK stays disabled.
                e.CanExecute = (CurrentItem?.CanValidate()).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gère l'enregistrement des données.
        /// </summary>
        /// <param name="sender">Le déclencheur.</param>
        /// <param name="e">Les données de l'événement.</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            var farmFilter = new FarmFilter();
            // With AllFarms set, Ids is null and no farm restriction is applied. Otherwise only
            // the selected farms are sent, at Grid level.
            if (CurrentItem.AllFarms)
            {
                farmFilter.LoadingLevel = LoadingLevel.Lookup;
                farmFilter.Ids = null;
            }
            else
            {
                farmFilter.LoadingLevel = LoadingLevel.Grid;
                // The HashSet drops any duplicate farm ids before they reach the service.
                farmFilter.Ids = new HashSet<Guid>(CurrentItem.FarmIds);
            }

            var farmsWatch = Stopwatch.StartNew();
            Hourglass.StartWait();

            List<FarmChange> result;
            try
            {
                // The specification ids are also deduplicated. Value is read only after
                // CheckBusinessResult has been given the result.
                var businessResult = ServiceProviderHelper<IInputFarmService>.Instance.AssociateSpecifications(farmFilter, new HashSet<Guid>(CurrentItem.SpecificationIds), null);
                CheckBusinessResult(businessResult);
                result = businessResult.Value;

                // Only farms whose SpecificationsChanged flag is true are kept. The plot step
                // below still covers every farm in result.
                FarmChangedIds = result.Where(item => item.SpecificationsChanged).Select(item => item.Id).ToList();
            }
            finally
            {
                // The finally block stops the hourglass even when the service call or the result
                // check throws.
                Hourglass.StopWait();
            }

            // This farm timing covers the filter setup, the service call and the hourglass. It
            // does not cover the plot batches.
            farmsWatch.Stop();

            var associateOnPlotsStatusMessage = ApplicationResources.Instance.GetString("Core.Third.Farm.AssociateFarmSpecificationForm.AssociateOnPlotsProgress");
            // One PlotSpecification is built per selected specification id, and the same list is
            // sent with every batch.
            var plotSpecifications = CurrentItem.SpecificationIds.Select(item => new PlotSpecification { SpecificationId = item }).ToList();

            var plotsWatch = Stopwatch.StartNew();
            // The plot filter is restricted only by harvest year, with company and farm group left
            // null. FarmIds is replaced on each batch.
            var plotFilter = new PlotFilter();
            plotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            plotFilter.DefaultFilterSettings.CompanyIds = null;
            plotFilter.DefaultFilterSettings.FarmGroupIds = null;
            plotFilter.DefaultFilterSettings.HarvestYearId = CurrentItem.HarvestYearId;

            var plotReportCount = 0;
            // The progress window's range is result.Count, the number of farms the association
            // returned.
            using (var wait = new Wait(result.Count, null, true))
            {
                int batchCount = 100;
                int progress = 0;
                // The farm ids go in chunks of 100. For example, 250 farms give batches of 100,
                // 100 and 50, with progress at 100, 200 and then 250.
                foreach (var batch in result.Select(item => item.Id).Batch(batchCount))
                {
                    plotFilter.DefaultFilterSettings.FarmIds = batch.ToList();

                    var plotResult = ServiceProviderHelper<IInputPlotService>.Instance.AddSpecifications(plotFilter, plotSpecifications);
                    CheckBusinessResult(plotResult);

                    // The Value from each batch is added up and reported later as
                    // PlotsUpdatedCount.
                    plotReportCount += plotResult.Value;
                    // Progress counts the ids actually in the batch, so a short last batch adds
                    // only its own size.
                    progress += plotFilter.DefaultFilterSettings.FarmIds.Count();
                    wait.Position = progress;
                    // The status message is formatted with the farms done so far and the total.
                    wait.Status = string.Format(CultureInfo.CurrentCulture, associateOnPlotsStatusMessage, progress, result.Count);
                }
            }

            plotsWatch.Stop();
            // Both timings are passed on. The plot timing covers only the batched
            // AddSpecifications calls.
            SendUsageMetrics(plotReportCount, farmsWatch.Elapsed, plotsWatch.Elapsed);
        }

        /// <summary>
        /// Envoi les métriques d'usage.
        /// </summary>
        /// <param name="plotsUpdatedCount">Le nombre de parcelles affectée par l'association.</param>
        /// <param name="farmAssociationsDuration">La durée de l'association aux exploitations.</param>
        /// <param name="plotsAssociationsDuration">La durée de l'association aux parcelles.</param>
        private void SendUsageMetrics(int plotsUpdatedCount, TimeSpan farmAssociationsDuration, TimeSpan plotsAssociationsDuration)
        {
            // The harvest year is fetched again by id, only to report its YearId.
            var harvestYear = InstanceFor(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentItem.HarvestYearId);
            var eventParameters = new TraceEventParameters();
            eventParameters.SetProperty("HarvestYear", FormattableString.Invariant($"{harvestYear.YearId}"));
            eventParameters.SetProperty("AllFarms", FormattableString.Invariant($"{CurrentItem.AllFarms}"));
            // This count comes from FarmChangedIds, so it holds only farms whose specifications
            // changed, not every farm that was processed.
            eventParameters.SetProperty("FarmsUpdatedCount", FormattableString.Invariant($"{FarmChangedIds.Count}"));
            eventParameters.SetProperty("PlotsUpdatedCount", FormattableString.Invariant($"{plotsUpdatedCount}"));
            // Durations are sent as total seconds in the invariant culture, so the decimal
            // separator does not depend on the user's locale.
            eventParameters.SetProperty("FarmAssociationsDuration", farmAssociationsDuration.TotalSeconds.ToString(CultureInfo.InvariantCulture));
            eventParameters.SetProperty("PlotsAssociationsDuration", plotsAssociationsDuration.TotalSeconds.ToString(CultureInfo.InvariantCulture));
            // Every parameter goes under one fixed event name.
            Lanlavik.Diagnostics.Trace.TrackEvent("Lanlavik.PV.Core.Third.Farm.Specifications.AssociateFarmSpecification", eventParameters);
        }

        /// <summary>
        /// Gère l'initialisation des filtres de saisie de campagne.
        /// </summary>
        /// <param name="sender">Le déclencheur.</param>
        /// <param name="e">Les données de l'événement.</param>
        private void HarvestYearId_LookupInitialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestYearFilter> e)
        {
            // Only visible harvest years are ever offered.
            e.Params.GetOnlyVisible = true;
            // When the user has typed criteria, the search is done at GridLookup level with the
            // criteria text. With no criteria and the None trigger, Lookup level is used. For any
            // other trigger, LoadingLevel is left as it was.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.GridLookup;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.None)
            {
                e.Params.LoadingLevel = LoadingLevel.Lookup;
            }
        }

        /// <summary>
        /// Gère l'initialisation des filtres de saisie des spécifications.
        /// </summary>
        /// <param name="sender">Le déclencheur.</param>
        /// <param name="e">Les données de l'événement.</param>
        private void SpecificationIds_LookupInitialize(object sender, InitializeLookupModuleEventArgs<LookupSpecificationFilter> e)
        {
            // This calls the farm data provider each time the lookup initializes, loading either
            // all farms or the selected ones.
            var farms = CurrentItem.GetCurrentFarms();
            e.Params.CompanyIds = farms.Select(item => item.CompanyId).Distinct().ToList();
            // The company filter is kept only when every current farm shares one company. For
            // example, companies A, A and B give the distinct list [A, B], which is emptied. The
            // list stays empty, not null.
            if (e.Params.CompanyIds.Count > 1)
            {
                e.Params.CompanyIds.Clear();
            }
            e.Params.FarmGroupIds = farms.Select(item => item.FarmGroupId).Distinct().ToList();
            // The farm group is kept only for exactly one distinct value. Zero or several groups
            // set it to null, so with no farms the company list is empty while the farm groups are
            // null.
            if (e.Params.FarmGroupIds.Count != 1)
            {
                e.Params.FarmGroupIds = null;
            }

            // Only visible specifications are offered.
            e.Params.IsOnlyVisible = true;
            // Unlike the harvest year lookup, the case with no criteria always falls back to
            // Lookup, whatever the trigger.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.GridLookup;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Lookup;
            }
        }

        /// <summary>
        /// Gère l'initialisation des filtres de saisie des exploitations.
        /// </summary>
        /// <param name="sender">Le déclencheur.</param>
        /// <param name="e">Les données de l'événement.</param>
        private void FarmIds_LookupInitialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // The farm lookup always loads at Lookup level, with no other restriction set here.
            e.Params.LoadingLevel = LoadingLevel.Lookup;
        }
    }
}
