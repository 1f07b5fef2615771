using System.Linq;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Assistance;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Assistance;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.Resources;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using AssociatePreviousPlot = Lanlavik.PV.Common.Assistance.AssociatePreviousPlot;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    /// <summary>
    /// Vue de saisie de l'assistance consistant à associer aux parcelles la parcelle historique d'origine
    /// </summary>
    public class AssociatePreviousPlotView : EntityViewBase<AssociatePreviousPlot>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<AssociatePreviousPlot, AssociatePreviousPlotView> AssociatePreviousPlotViewInstance = new EntityInstanceProperty<AssociatePreviousPlot, AssociatePreviousPlotView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AssociatePreviousPlot, AssociatePreviousPlotView, System.Guid?> HarvestYearIdProperty = new EntityValueProperty<AssociatePreviousPlot, AssociatePreviousPlotView, System.Guid?>("HarvestYearId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? HarvestYearId
        {
            get { return GetValue<System.Guid?>(HarvestYearIdProperty); }
            set { SetValue<System.Guid?>(HarvestYearIdProperty, value); }
        }

        /// <summary>
        /// Recherche les parcelles de l'année discriminante dont le champ 'PreviousPlotId' n'est pas renseigné.
        /// Pour chaque groupe, les parcelles sensibles sont recherchées et un algorithme de correspondance
        /// détermine si une parcelle préalablement archivée peut être liées à cette dernière. Le bilan
        /// du nombre de parcelles traitées est affiché dans une boite de dialogue.
        /// </summary>        
        public bool Execute()
        {
            // Instance du service adhoc
            IInputPlotService inputPlotService = Module.InstanceOf<IInputPlotService>();

            // Recherche des groupes de fermes auxquelles l'utilisateur courant à accès, sans contrainte de seuil
            LookupFarmGroupDataProvider lookupFarmGroupDataProvider = Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description);
            LookupFarmGroupFilter lookupFarmGroupFilter = new LookupFarmGroupFilter();
            lookupFarmGroupFilter.RespectThreshold = false;
            lookupFarmGroupFilter.LoadingLevel = LoadingLevel.Small;
            BusinessResult<IEnumerable<LookupFarmGroup>> getFarmGroupsResult = lookupFarmGroupDataProvider.GetEntities(lookupFarmGroupFilter);
            if (!CheckBusinessResult(getFarmGroupsResult))
            {
                return false;
            }
            List<LookupFarmGroup> farmGroups = getFarmGroupsResult.Value.ToList();

            // Recherche des parcelles
            PlotFilter plotFilter = new PlotFilter();
            plotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // - Pour l'année discriminante:
            plotFilter.DefaultFilterSettings.HarvestYearId = HarvestYearId.Value;
            // - Sans contrainte de respect de seuil des fermes:
            plotFilter.DefaultFilterSettings.FarmIds = null;
            // - Pour les parcelles en cours uniquement:
            plotFilter.PlotFilterSettings.SetKinds(PVPlotKinds.Current);
            // - Avec géométrie:
            plotFilter.OnlyWithGeometry = true;
            int totalPlotsCount = 0;
            int plotsCountTreated = 0;
            using (Lanlavik.PV.Core.Map.Spreading.Wait wait = new Lanlavik.PV.Core.Map.Spreading.Wait(farmGroups.Count, null, true))
            {
                foreach (LookupFarmGroup farmGroup in farmGroups)
                {
                    wait.Status = farmGroup.Name;
                    plotFilter.LoadingLevel = LoadingLevel.Small;
                    plotFilter.Ids = null;
                    plotFilter.DefaultFilterSettings.FarmGroupIds = farmGroup.Id.Yield().ToList();
                    BusinessResult<PlotCollection> loadPlotsResult = inputPlotService.LoadPlots(plotFilter, PlotInfoLevels.Silhouette, out int _);
                    if (!CheckBusinessResult(loadPlotsResult))
                    {
                        return false;
                    }
                    // - Parcelles sans parcelle historique
                    plotFilter.LoadingLevel = LoadingLevel.Tiny;
                    plotFilter.Ids = new HashSet<System.Guid>(loadPlotsResult.Value.Where(item => !item.PlotDescription.PreviousPlotId.HasValue).Select(item => item.Id));
                    if (plotFilter.Ids.Count != 0)
                    {
                        totalPlotsCount += plotFilter.Ids.Count; // Pour le calcul de nombre de parcelles traitées
                        // - Appel du service
                        BusinessResult<List<System.Guid>> actionResult = inputPlotService.AssociatePreviousPlot(plotFilter);
                        if (!CheckBusinessResult(actionResult))
                        {
                            return false;
                        }
                        plotsCountTreated += actionResult.Value.Count; // Pour le calcul de nombre de parcelles traitées
                    }
                    wait.Progress(1);
                }
            }
            // Message de résultat
            DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.AssociatePreviousPlotsResult", plotsCountTreated, totalPlotsCount - plotsCountTreated));
            // - Retourne un résultat positif
            return true;
        }

        public void ResetData()
        {
            BeginEdit();
            HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
        }
    }
}
