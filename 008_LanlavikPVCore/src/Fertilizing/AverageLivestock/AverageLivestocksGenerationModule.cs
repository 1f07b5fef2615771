using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using PVCommon = Lanlavik.PV.Common;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock;

/// <summary>
/// Class AverageLivestocksGenerationModule.
/// </summary>
public class AverageLivestocksGenerationModule : UIItemModule<PVCommon.List.HarvestYear.HarvestYear, List.HarvestYear.HarvestYearView>
{
    /// <summary>
    /// Harvest year
    /// </summary>
    /// <value>The selected harvest year.</value>
    public PVCommon.List.HarvestYear.HarvestYear SelectedHarvestYear { get; set; }

    public DefaultFilterSettings AverageLivestocksGenerationDefaultFilterSettings { get; set; }


    /// <summary>
    /// Constructeur.
    /// </summary>
    public AverageLivestocksGenerationModule()
    {
        // Abonnement à l'événement d'initialisation des lookups module
        List.HarvestYear.AvailableLookupHarvestYearModule.LookupEvents[List.HarvestYear.HarvestYearView.IdProperty].Initialize += AverageLivestocksGenerationModule_Initialize;
        // Abonnement à l'évènement de changement de propriété IdProperty
        List.HarvestYear.HarvestYearView.IdProperty.Changed += IdProperty_Changed;
    }

    /// <summary>
    /// Lookup d'initialisation.
    /// </summary>
    private void AverageLivestocksGenerationModule_Initialize(object sender, InitializeLookupModuleEventArgs<PVCommon.List.HarvestYear.AvailableLookupHarvestYearFilter> e)
    {
        // En cas de consultation
        if (e.FilterParams != null)
        {
            //On recupere la valeur de lecran de rechercheavancee
            e.Params.LoadingLevel = LoadingLevel.Details;
            // With advanced search criteria, the lookup loads details and filters on the criteria
            // text.
            e.Params.FilterValue = e.FilterParams.Criteria.ToString();
        }
        else if (e.CurrentTrigger == InitializeTrigger.DataClear)
        {
            // On a data clear only simple loading is needed.
            e.Params.LoadingLevel = LoadingLevel.Simple;
        }
        // Farms, current year and management usage are applied on every initialization, whatever
        // the trigger.
        e.Params.FarmIds = AverageLivestocksGenerationDefaultFilterSettings.FarmIds;
        e.Params.CurrentHarvestYearId = AverageLivestocksGenerationDefaultFilterSettings.HarvestYearId;
        e.Params.HarvestYearUsage = PVCommon.List.HarvestYear.HarvestYearUsage.Management;
    }

    /// <summary>
    /// Changement de référence.
    /// </summary>
    private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PVCommon.List.HarvestYear.HarvestYear, List.HarvestYear.HarvestYearView, Guid> e)
    {
        // SelectedHarvestYear is set only in LoadData. When no harvest year was found there, the
        // module has no view of its own, so the change came from another view and is ignored.
        var lookupHarvestYear = InstanceFor<List.HarvestYear.AvailableLookupHarvestYearDataProvider>(List.HarvestYear.AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntity(e.CurrentValue);
        if (lookupHarvestYear != null && SelectedHarvestYear != null)
        {
            // SelectedHarvestYear is the same instance as CurrentEntity, so these fields update
            // the current entity too.
            SelectedHarvestYear.Id = lookupHarvestYear.Id;
            SelectedHarvestYear.YearId = lookupHarvestYear.YearId;
            SelectedHarvestYear.IsVisible = lookupHarvestYear.IsVisible;
        }
    }

    /// <summary>
    /// Chargement des données
    /// </summary>
    public void LoadData()
    {
        // Recupération de la liste des campagnes disponibles pour l'exploitation
        var filter = new PVCommon.List.HarvestYear.AvailableLookupHarvestYearFilter
        {
            CurrentHarvestYearId = AverageLivestocksGenerationDefaultFilterSettings.HarvestYearId,
            FarmIds = AverageLivestocksGenerationDefaultFilterSettings.FarmIds,
            LoadingLevel = LoadingLevel.Simple,
            HarvestYearUsage = PVCommon.List.HarvestYear.HarvestYearUsage.Management,
        };

        BusinessResult businessResult;
        // businessResult is not inspected; a null list simply leaves no year selected.
        IEnumerable<PVCommon.List.HarvestYear.LookupHarvestYear> harvestYears = InstanceFor<List.HarvestYear.AvailableLookupHarvestYearDataProvider>(List.HarvestYear.AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntities(filter, out businessResult);
        // Selection de la campagne la plus avancée
        if (harvestYears != null)
        {
            // Sorting by YearId makes the last item the most recent harvest year, e.g. years 2021,
            // 2023, 2022 give 2023.
            harvestYears = harvestYears.OrderBy(i => i.YearId);
            var lastYear = harvestYears.LastOrDefault();
            // With no available year, CurrentEntity and SelectedHarvestYear keep their previous
            // values.
            if (lastYear != null)
            {
                // A new entity is built from the lookup fields rather than reusing the lookup
                // object.
                CurrentEntity = new PVCommon.List.HarvestYear.HarvestYear();
                CurrentEntity.Id = lastYear.Id;
                CurrentEntity.IsVisible = lastYear.IsVisible;
                CurrentEntity.YearId = lastYear.YearId;
                SelectedHarvestYear = CurrentEntity;
            }
        }
    }
}
