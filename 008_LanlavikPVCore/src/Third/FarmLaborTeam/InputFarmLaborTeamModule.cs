/*
 * Backs the editable list of farm labor teams, keeping entities in step with a paged REST resource
 * and wiring the lookups used to edit them. LoadData reads every page of teams for the filter's
 * farm groups, converts them with the ordered harvest-year ids, and preloads farm group and third
 * lookups in one batch before filling the list. The constructor subscribes handlers to view
 * events: default values and initialization set the farm group and harvest year, harvest-year
 * changes move the current composition, and farm-group changes clear members. On save, deletions
 * go through a delete manager, while an added or modified current item is posted or put, with API
 * errors turned into business results.
 */
namespace Lanlavik.PV.Core.Third.FarmLaborTeam;


using Lanlavik.PV.Common.Settings;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using IpLookup = Lanlavik.PV.Common;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.List.HarvestYear;
using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

/// <summary>
/// Module liste des équipes de travaux des champs.
/// </summary>
public class InputFarmLaborTeamModule : PVModule<FarmLaborTeam, FarmLaborTeamView>
{
    private LookupHarvestYearDataProvider _lookupHarvestYearDataProvider;
    private LookupFarmGroupDataProvider _lookupFarmGroupDataProvider;
    private LookupThirdDataProvider _lookupThirdDataProvider;
    /// <summary>
    /// True only while OpenFarmLaborLookup shows its modal lookup. FarmGroupOverrideRightType
    /// passes it to the rule, so the farm group right can differ while that lookup is open.
    /// </summary>
    private bool _isLookupModal = false;
    private const string _apiRelativePath = "resources/v2.0/farm-labor-teams";
    private IApiClientHelper<ApiFarmLaborTeam> _apiClientHelper;
    /// <summary>
    /// Static, so campaign ranges computed by one module instance are reused by every other. The
    /// key is the harvest year id. ClearCache does not empty it.
    /// </summary>
    private static readonly Dictionary<Guid, (DateTime CampaignStart, DateTime CampaignEnd)> _harvestYearDateCache = [];
    public static readonly ViewBase<ListOfEntities<FarmLaborTeam>>.ViewCommandProperty<InputFarmLaborTeamModule> ShowFarmLaborLookupCommandProperty = new("ShowFarmLaborLookupCommand", ShowFarmLaborLookupCommandProperty_Execute);
    /// <summary>
    /// These three providers are created on first access through ??= and then kept for the module's
    /// lifetime.
    /// </summary>
    internal LookupHarvestYearDataProvider LookupHarvestYearDataProvider => _lookupHarvestYearDataProvider ??= InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
    internal LookupFarmGroupDataProvider LookupFarmGroupDataProvider => _lookupFarmGroupDataProvider ??= InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description);
    internal LookupThirdDataProvider LookupThirdDataProvider => _lookupThirdDataProvider ??= InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description);

    /// <summary>
    /// Lecture du droit d'accès au navigateur.
    /// </summary>
    [DependOn("CurrentItems.Count")]
    [DependOn("CurrentItems[AnyItems].IsSelected")]
    public RightType NavigatorRightType
    {
        get
        {
            // Navigation is disabled when the list is empty or null.
            if (CurrentItems == null || CurrentItems.Count == 0)
            {
                return RightType.None;
            }
            // It is also disabled on a multi-selection. With items present and zero or one
            // selected, it returns Write.
            if (CurrentItems.SelectedItems.Count > 1)
            {
                return RightType.None;
            }
            return RightType.Write;
        }
    }

    /// <summary>
    /// Lecture du droit d'accès à la modification du groupe de champs.
    /// </summary>
    public RightType FarmGroupOverrideRightType => FarmLaborTeamRule.GetFarmGroupOverrideRightType(GetFarmGroupDisplayInfo(), _isLookupModal);

    /// <summary>
    /// Gets farm group label
    /// </summary>
    /// <returns>Farm group label</returns>
    public static string FarmGroupLabel => FarmLaborTeamRule.GetFarmGroupLabel(GetFarmGroupDisplayInfo());

    private static FarmGroupDisplayInfo GetFarmGroupDisplayInfo()
    {
        // The display info comes from the shared function manager instance, so FarmGroupLabel can
        // stay static.
        IFunctionManager functionManager = FunctionManager.Instance;
        return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(functionManager, "327");
    }

    /// <summary>
    /// Gets or sets the filter settings
    /// </summary>
    public DefaultFilterSettings Filter { get; set; }

    /// <summary>
    /// Commande d'affichage du lookup des membres de l'équipe.
    /// </summary>
    public ViewCommand ShowFarmLaborLookupCommand
    {
        get { return GetValue(ShowFarmLaborLookupCommandProperty); }
    }

    /// <summary>
    /// Show farm labor lookup command execute
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Execute event arg</param>
    private static void ShowFarmLaborLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmLaborTeamModule> e)
    {
        var view = e.EntityView;
        // Each null-conditional step stops the command quietly when there is no current team, no
        // compositions, or no current composition.
        var composition = view.CurrentItems?.CurrentItem?.Compositions?.CurrentItem;
        if (composition == null)
        {
            return;
        }
        // On ouvre le lookup avec les Tiers déjà sélectionnés passés en sélection initiale
        var previousFarmLaborIds = composition.FarmLabors.Where(fl => !fl.Id.IsNullOrEmpty()).Select(fl => fl.Id);
        List<Guid> currentFarmLaborIds = view.OpenFarmLaborLookup(previousFarmLaborIds.ToList());
        // Si il n'y a pas de modification dans la sélection de Tiers, on quitte sans mettre à jour
        if (currentFarmLaborIds.Equals(previousFarmLaborIds))
        {
            return;
        }
        // The lazy previous-id sequence is enumerated again here, after the lookup has returned.
        UpdateFarmLabors(composition, previousFarmLaborIds, currentFarmLaborIds);
    }

    internal static void UpdateFarmLabors(
        FarmLaborTeamCompositionView currentCompositionView,
        IEnumerable<Guid> previousFarmLaborIds,
        IEnumerable<Guid> currentFarmLaborIds)
    {
        // Each id that is new in the lookup result gets a fresh row. The code relies on Add making
        // that row the current item before its Id is set. Example: previous {A, B} and current {B,
        // C} adds a row for C.
        foreach (var addedFarmLaborId in currentFarmLaborIds.Except(previousFarmLaborIds))
        {
            currentCompositionView.FarmLabors.Add();
            currentCompositionView.FarmLabors.CurrentItem.Id = addedFarmLaborId;
        }
        // ToList takes a snapshot before any removal, so the collection is not changed while it is
        // being enumerated. In the same example, the row for A is removed. Rows with an empty Id
        // are never removed here.
        foreach (var removedFarmLabor in currentCompositionView.FarmLabors.Where(fl => !fl.Id.IsNullOrEmpty() && !currentFarmLaborIds.Contains(fl.Id)).ToList())
        {
            currentCompositionView.FarmLabors.Remove(removedFarmLabor);
        }
    }

    private List<Guid> OpenFarmLaborLookup(List<Guid> selectedIds)
    {
        // A local handler subscribed only to the events keyed by this helper, so the modal lookup
        // gets the selector setup and not the inline one.
        void Handler(object s, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
        {
            InputFarmLaborTeamModule_InitializeLookupThirds_Selector(e);
        }

        LookupHelper lookupHelper = LookupHelper.CreateHelper(this);
        lookupHelper.KindId = "FarmLaborModalLookupKind";
        // Multi-selection with SelectedKeys preset lets the user add and remove members in one
        // pass. The returned keys replace the selection as a whole.
        lookupHelper.IsMultiSelection = true;
        lookupHelper.SelectedKeys = selectedIds;
        try
        {
            // The flag is set before the lookup is shown and cleared in finally, so it is reset
            // even if Show or the cast throws.
            _isLookupModal = true;
            UILookupModuleBase<LookupThirdModule, LookupThird, LookupThirdView, Guid, LookupThirdFilter, LookupThirdFilterView>.LookupEvents[lookupHelper].Initialize += Handler;
            lookupHelper.Show();
            UILookupModuleBase<LookupThirdModule, LookupThird, LookupThirdView, Guid, LookupThirdFilter, LookupThirdFilterView>.LookupEvents[lookupHelper].Initialize -= Handler;
            // Show blocks until the lookup closes, so SelectedKeys holds the user's final
            // selection when it is read here.
            return (List<Guid>)lookupHelper.SelectedKeys;
        }
        finally
        {
            _isLookupModal = false;
        }
    }

    internal void SetApiClientHelper(IApiClientHelper<ApiFarmLaborTeam> apiClientHelper)
    {
        // Internal setter for the API client. The constructor installs the default client through
        // it, and any later call replaces the client used by load, save and delete.
        _apiClientHelper = apiClientHelper;
    }

    // Constructor
    public InputFarmLaborTeamModule(): base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
    {
        // The API client must be set before any load or save, because LoadData,
        // Manager_SaveExecuted and the delete manager all use it.
        SetApiClientHelper(new Lanlavik.PV.Common.ApiClientHelper<ApiFarmLaborTeam>());
        FarmLaborTeamView.FarmLaborTeamViewInstance.SetDefaultValues += FarmLaborTeamViewInstance_SetDefaultValues;
        FarmLaborTeamView.FarmLaborTeamViewInstance.Initialized += FarmLaborTeamViewInstance_Initialized;
        // Inline third lookups on a farm labor Id cell use this handler. The modal member lookup
        // uses a handler keyed by its own helper instead.
        UILookupModuleBase<LookupThirdModule, LookupThird, LookupThirdView, Guid, LookupThirdFilter, LookupThirdFilterView>.LookupEvents[FarmLaborTeamFarmLaborView.IdProperty].Initialize += InputFarmLaborTeamModule_InitializeLookupThirds;
        UILookupModuleBase<LookupFarmGroupModule, LookupFarmGroup, LookupFarmGroupView, Guid, LookupFarmGroupFilter, LookupFarmGroupFilterView>.LookupEvents[FarmLaborTeamView.FarmGroupIdProperty].Initialize += InputFarmLaborTeamModule_InitializeLookupFarmGroup;
        FarmLaborTeamView.CurrentHarvestYearIdProperty.Changed += CurrentHarvestYearIdProperty_Changed;
        FarmLaborTeamView.FarmGroupIdProperty.Changed += FarmGroupIdProperty_Changed;
        FarmLaborTeamCompositionView.FarmLaborsProperty.Created += FarmLaborsProperty_Created;
        CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        // Saving is done here through the REST API, and e.Success reports the outcome back to the
        // manager.
        Manager.SaveExecuted += Manager_SaveExecuted;
    }

    /// <summary>
    /// Farm labor property created
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Event arg</param>
    private void FarmLaborsProperty_Created(object sender, ListPropertyEventArgs<FarmLaborTeamFarmLaborView> e)
    {
        // Every farm labor list view created for a composition is sorted by Name, ascending.
        System.ComponentModel.SortDescription sd = new("Name", System.ComponentModel.ListSortDirection.Ascending);
        e.ListView.SortDescriptions.Add(sd);
    }

    private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
    {
        // Remontées
        BusinessResult result = new();
        // Si il y a des suppressions, on effectue les suppressions
        if (DeletedEntities.Count > 0)
        {
            FarmLaborTeamDeleteManager deleteManager = new (this, _apiClientHelper, _apiRelativePath);
            deleteManager.TryDeleteEntities(out result);
        }
        else if (CurrentItems.CurrentItem is not null)
        {
            // On effectue la mise à jour
            if (CurrentItems.CurrentItem.IsAdded) // Cas d'ajout
            {
                ApiErrors apiErrors;
                ApiFarmLaborTeam apiFarmLaborTeam;
                // Add case: the updating entity is serialized and POSTed. On success the API
                // returns the created team, whose Id replaces the local one.
                string json = ApiFarmLaborTeamHelper.Serialize(CurrentItems.CurrentItem.UpdatingEntity); 
                (apiFarmLaborTeam, apiErrors) = _apiClientHelper.Post(relativePath: _apiRelativePath, jsonParam: json); 
                if (apiErrors is not null)
                {
                    result.Merge(Convert(apiErrors));
                }
                else
                {
                    // On sauve la farmgroup dans le filtre pour la réaffectation de la valeur par défaut à la prochaine entrée
                    DefaultFilterSettingsHelper.SetDefaultFarmGroupId(Filter, CurrentItems.CurrentItem.FarmGroupId);
                    // The Id is assigned inside a BeginEdit/EndEdit pair, so the item's edit
                    // session covers the change.
                    CurrentItems.CurrentItem.BeginEdit();
                    CurrentItems.CurrentItem.Id = apiFarmLaborTeam.Id;
                    CurrentItems.CurrentItem.EndEdit();
                }
            }
            else if (CurrentItems.CurrentItem.IsModified) // Cas de modification
            {
                ApiErrors apiErrors; 
                // Modify case: PUT to the same path with the team Id. Convert returns an empty
                // result when apiErrors is null, so merging it is harmless on success.
                string json = ApiFarmLaborTeamHelper.Serialize(CurrentItems.CurrentItem.UpdatingEntity);
                (_, apiErrors) = _apiClientHelper.Put(relativePath: _apiRelativePath, id: CurrentItems.CurrentItem.Id, jsonParam: json);
                result.Merge(Convert(apiErrors));
            }
        }
        // Check remontées
        CheckBusinessResult(result);
        // Any violation, whether from delete, POST or PUT, marks the save as failed.
        e.Success = !result.HasViolations();
    }

    private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<FarmLaborTeamView> e)
    {
        // Only the confirmation message is read from this delete manager, so it is built with an
        // empty path.
        FarmLaborTeamDeleteManager deleteManager = new(this, _apiClientHelper, "");
        e.Message = deleteManager.GetDeleteRequestMessage();
    }

    private void FarmLaborTeamViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<FarmLaborTeam, FarmLaborTeamView> e)
    {
        // New views start on the filter's harvest year. Filter must already be set when a view is
        // initialized.
        e.EntityView.CurrentHarvestYearId = Filter.HarvestYearId;
        MoveInCompositions(e.EntityView.CurrentHarvestYearId, e.EntityView);
    }

    private void CurrentHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmLaborTeam, FarmLaborTeamView, Guid> e)
    {
        MoveInCompositions(e.CurrentValue, e.EntityView);
    }

    /// <summary>
    /// Selects the composition matching the harvest year, or the first one if none matches. An
    /// empty id leaves the selection unchanged. SingleOrDefault throws if two compositions share
    /// the same harvest year.
    /// </summary>
    private static void MoveInCompositions(Guid harvestYearId, FarmLaborTeamView farmLaborTeamView)
    {
        if (harvestYearId == Guid.Empty)
        {
            return;
        }
        var compositionForHarvestYear = farmLaborTeamView.Compositions.SingleOrDefault(c => c.HarvestYearId == harvestYearId);
        if (compositionForHarvestYear is not null)
        {
            farmLaborTeamView.Compositions.MoveCurrentTo(compositionForHarvestYear);
        }
        else
        {
            farmLaborTeamView.Compositions.MoveCurrentToFirst();
        }
    }

    private void FarmGroupIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmLaborTeam, FarmLaborTeamView, Guid> e)
    {
        // La valeur initiale est vide : on ne vide pas les FarmLabors
        if (e.OldValue.Equals(Guid.Empty))
        {
            return;
        }
        // Parfois il n'y a pas de compositons car l'InitializeFarmLaborTeamView se déclanche pas
        if (!e.EntityView.Compositions.Any())
        {
            return;
        }
        // Members are picked from a lookup filtered by the farm group, so all compositions lose
        // their members when the group changes.
        foreach (FarmLaborTeamCompositionView compositionView in e.EntityView.Compositions.Where(c => c.FarmLabors.IsNotNullOrEmpty()))
        {
            compositionView.FarmLabors.Clear();
        }
    }

    private void InputFarmLaborTeamModule_InitializeLookupFarmGroup(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
    {
        // A typed search switches to Entity loading with the criteria text as the filter. The
        // first opening uses the lighter Row level. Other triggers keep the level they already
        // have.
        if (e.FilterParams is not null)
        {
            e.Params.LoadingLevel = IpLookup.LoadingLevel.Entity;
            e.Params.FilterValue = e.FilterParams.Criteria.ToString();
        }
        else if (e.CurrentTrigger == InitializeTrigger.Initialize)
        {
            e.Params.LoadingLevel = IpLookup.LoadingLevel.Row;
        }
        // Choices are limited to the farm groups in the module filter, and the current team's
        // group is preselected.
        e.Params.FarmGroupIds = Filter.FarmGroupIds;
        if (CurrentItems?.CurrentItem is not null && !CurrentItems.CurrentItem.FarmGroupId.IsNullOrEmpty())
        {
            e.Params.SelectedKeys = [CurrentItems.CurrentItem.FarmGroupId];
        }
    }

    private void InputFarmLaborTeamModule_InitializeLookupThirds(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
    {
        if (e.FilterParams is not null)
        {
            e.Params.LoadingLevel = IpLookup.LoadingLevel.Entity;
            e.Params.FilterValue = e.FilterParams.Criteria.ToString();
        }
        else if (e.CurrentTrigger == InitializeTrigger.Initialize)
        {
            e.Params.LoadingLevel = IpLookup.LoadingLevel.Row;
        }
        // The shared setup also returns the current composition's member ids. Only when there are
        // members are they passed as affected thirds, with the focused member as the current
        // third.
        var affectedThirds = InitializeLookupThirds(e);
        if (affectedThirds.Count > 0)
        {
            e.Params.AffectedThirds = affectedThirds;
            if (CurrentItems?.CurrentItem?.Compositions?.CurrentItem?.FarmLabors?.CurrentItem is not null)
            {
                e.Params.CurrentThirdId = CurrentItems.CurrentItem.Compositions.CurrentItem.FarmLabors.CurrentItem.Id;
            }
        }
    }

    // Corps partagé avec la version modale
    private List<Guid> InitializeLookupThirds(InitializeLookupModuleEventArgs<LookupThirdFilter> e)
    {
        // Common criteria for both third lookups: natural persons only, intern or external, with
        // mobile phone loaded.
        e.Params.InputKind = InputKinds.MemberTeamLabor;
        e.Params.LoadMobilePhone = true; // Ajout du téléphone portable
        e.Params.ThirdKinds = ThirdKinds.Natural;
        // A null current item leaves the farm group filter unset, and no harvest dates are sent
        // without a current composition.
        var farmGroupId = CurrentItems?.CurrentItem?.FarmGroupId;
        if (farmGroupId.HasValue)
        {
            e.Params.FarmGroupId = farmGroupId.Value;
        }

        e.Params.ThirdCategories = ThirdCategories.Intern | ThirdCategories.External;
        var compositions = CurrentItems?.CurrentItem?.Compositions;
        if (compositions?.CurrentItem is not null)
        {
            (DateTime? harvestYearStartingDate, DateTime? harvestYearEndingDate) = GetHarvestYearDates(compositions.CurrentItem.UpdatingEntity);
            e.Params.HarvestYearStartingDate = harvestYearStartingDate;
            e.Params.HarvestYearEndingDate = harvestYearEndingDate;
            // Returned ids include every member row of the current composition, so both callers
            // can mark already affected thirds.
            return compositions.CurrentItem.FarmLabors.Select(fl => fl.Id).ToList();
        }

        return [];
    }

    // Récupération des dates de la campagne
    internal (DateTime? CampaignStart, DateTime? CampaignEnd) GetHarvestYearDates(FarmLaborTeamComposition composition)
    {
        // The range is keyed on the current team's CurrentHarvestYearId. The composition argument
        // is used only to attach the error.
        Guid harvestYearId = CurrentItems.CurrentItem.CurrentHarvestYearId;
        if (_harvestYearDateCache.TryGetValue(harvestYearId, out var cached))
        {
            return (cached.CampaignStart, cached.CampaignEnd);
        }

        LookupHarvestYear campaign = LookupHarvestYearDataProvider.GetEntity(harvestYearId);
        if (campaign is not null)
        {
            // Du 1er septembre précédent au 31 décembre (référence métier)
            DateTime start = new(campaign.YearId - 1, 9, 1, 0, 0, 0, DateTimeKind.Utc);
            // For a campaign with YearId N, the range runs from 1 September of N-1 at 00:00:00 UTC
            // to 31 December of N at 23:59:59 UTC, about sixteen months.
            DateTime end = new(campaign.YearId, 12, 31, 23, 59, 59, DateTimeKind.Utc);
            _harvestYearDateCache[harvestYearId] = (start, end);
            return (start, end);
        }
        else
        {
            // An unknown harvest year reports a not-exists error on the composition's
            // HarvestYearId and returns null dates, and nothing is cached for it.
            BusinessResult result = new();
            result.AddError<Guid>(propertyExpression: () => composition.HarvestYearId, BusinessErrorKindsPV.EntityRef.NotExistError, resourceIdMessage: "Core.Third.FarmLaborTeam.Message.HarvestYearError");
            CheckBusinessResult(result);
            return (null, null);
        }
    }

    private void InputFarmLaborTeamModule_InitializeLookupThirds_Selector(InitializeLookupModuleEventArgs<LookupThirdFilter> e)
    {
        // Filtre toujours visible pour le loockup dédié
        e.Params.IsFilterShown = true;
        // Unlike the inline lookup, the modal one always loads at Row level, whatever the trigger.
        e.Params.LoadingLevel = IpLookup.LoadingLevel.Row;
        List<Guid> affectedThirds = InitializeLookupThirds(e);
        if (affectedThirds.Count > 0)
        {
            // Existing members are preselected in the modal lookup by copying them into
            // SelectedKeys.
            e.Params.SelectedKeys = [.. affectedThirds];
        }
    }

    private void FarmLaborTeamViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<FarmLaborTeam, FarmLaborTeamView> e)
    {
        // The default farm group is the one saved after the last successful add.
        Guid farmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(Filter);
        // The rule receives every harvest year id, ordered by YearId, to set up the new team's
        // defaults.
        FarmLaborTeamRule.InitializeDefaultValues(e.NewEntity, farmGroupId, GetAllHarvestYearIds(e));
    }

    private IEnumerable<Guid> GetAllHarvestYearIds(EntityInstancePropertySetDefaultValuesEventArgs<FarmLaborTeam, FarmLaborTeamView> e)
    {
        // All harvest years are read at Row level. LoadData calls this with e set to null, so the
        // Handled flag is set only on the default-values path.
        IEnumerable<LookupHarvestYear> lookupHarvestYears = LookupHarvestYearDataProvider.GetEntities(new LookupHarvestYearFilter { LoadingLevel = IpLookup.LoadingLevel.Row }, out BusinessResult businessResult);
        if (!CheckBusinessResult(businessResult))
        {
            // On a failed lookup, the event is marked handled and an empty id list is returned.
            if (e is not null)
                e.Handled = true;
            return [];
        }
        return lookupHarvestYears?.OrderBy(hy => hy.YearId).Select(hy => hy.Id);
    }

    internal bool LoadData()
    {
        // Ne rien charger s'il n'y a pas de FarmGroup dans le filtre
        if (Filter is null || Filter.FarmGroupIds is null || Filter.FarmGroupIds.Count == 0)
        {
            CurrentEntities.LoadFrom([]);
            return true;
        }

        List<ApiFarmLaborTeam> apiFarmLaborTeams = [];
        // Pages of up to 200 teams are requested. Page is incremented after each successful
        // response.
        GetFarmLaborTeamRequest apiFarmLaborTeamRequest = new() { Limit = 200 };

        // The body serializes to a JSON object with one farmGroupIds array, posted to the filters
        // sub-path.
        var rawFilter = new Dictionary<string, List<Guid>>{ { "farmGroupIds", Filter.FarmGroupIds } };
        string filter = JsonConvert.SerializeObject(rawFilter);
        string path = $"{_apiRelativePath}/filters";

        Lanlavik.PV.Common.ApiGetResult<ApiFarmLaborTeam> apiResult;
        do
        {
            var (errorApiResult, apiErrors) = _apiClientHelper.Get(relativePath: path, jsonParam: filter, queryParams: apiFarmLaborTeamRequest.ToQueryParams());

            apiResult = errorApiResult;

            BusinessResult<HashSet<Guid>> businessResult = Convert(apiErrors, true);
            // On an API error or a null result, loading stops and returns true, and
            // CurrentEntities keeps what it held before.
            if (!CheckBusinessResult(businessResult) || apiResult is null)
            {
                return true;
            }
            apiFarmLaborTeams.AddRange(apiResult.Results);
            apiFarmLaborTeamRequest.Page++;

        } while (!apiResult.IsLastPage());

        // Si il n'y a pas de résultat, on n'a pas besoin de continuer
        if (apiFarmLaborTeams.Count == 0)
        {
            CurrentEntities.LoadFrom([]);
            return true;
        }

        IEnumerable<Guid> harvestYearIds = GetAllHarvestYearIds(null);
        // Teams are converted with the ordered harvest year ids, which the conversion receives
        // alongside the API teams.
        List<FarmLaborTeam> farmLaborTeams = ApiFarmLaborTeamHelper.Convert(apiFarmLaborTeams, harvestYearIds);
        if (Filter.DisplayOnlyVisibleInList)
        {
            // With DisplayOnlyVisibleInList set, teams that are not visible are dropped before the
            // lookups are preloaded.
            farmLaborTeams.RemoveAll(team => !team.IsVisible);
        }

        // Lookups are filled before LoadFrom, so farm group and third display values can be
        // resolved when rows appear.
        InitializeLookups(farmLaborTeams);
        CurrentEntities.LoadFrom(farmLaborTeams);

        return true;
    }

    private void InitializeLookups(List<FarmLaborTeam> farmLaborTeams)
    {
        if (farmLaborTeams.IsNullOrEmpty())
        {
            return;
        }
        // Each GetEntities call only queues a request. Nothing is fetched until LoadEntities runs.
        LoadingListManager loadingListManager = new(this);
        // Remplissage des Lookups pour groupes de champs
        HashSet<Guid> farmGroupIds = new(farmLaborTeams.Select(farmLaborTeam => farmLaborTeam.FarmGroupId));
        if (farmGroupIds.Any())
        {
            loadingListManager.GetEntities(new LookupFarmGroupFilter { IdsToLoad = farmGroupIds, LoadingLevel = IpLookup.LoadingLevel.Detail });
        }

        // Remplissage des Lookups pour tiers
        HashSet<Guid> currentThirdIds = new(farmLaborTeams.SelectMany(farmLaborTeam => farmLaborTeam.Compositions.SelectMany(composition => composition.FarmLabors)).Select(farmLabor => farmLabor.Id));
        if (currentThirdIds.Any())
        {
            loadingListManager.GetEntities(new LookupThirdFilter { IdsToLoad = currentThirdIds, LoadingLevel = IpLookup.LoadingLevel.Detail, LoadMobilePhone = true, ThirdKinds = ThirdKinds.Natural, ThirdCategories = ThirdCategories.Intern | ThirdCategories.External });
        }
        // Exécution unique en fin de bloc pour limiter la multiplication des requêtes : tous les GetEntities précédents sont consolidés en un seul LoadEntities.
        BusinessResult businessResult = loadingListManager.LoadEntities();
        CheckBusinessResult(businessResult);
    }

    internal BusinessResult<HashSet<Guid>> Convert(ApiErrors apiErrors, bool isLoading = false)
    {
        BusinessResult<HashSet<Guid>> errorsResult = new();

        if (apiErrors is null)
            return errorsResult;

        FarmLaborTeamApiErrorsHelper converter = new (LookupHarvestYearDataProvider, LookupFarmGroupDataProvider, LookupThirdDataProvider);
        // While loading, no current entity is given to the converter, so errors are not tied to an
        // edited team.
        var farmLaborTeam = isLoading ? null : CurrentItems?.CurrentItem?.Entity;

        // Each API error code and message is added to the same result through the helper built
        // with the three lookup providers.
        foreach (ApiErrors.Error error in apiErrors.Errors)
        {
            converter.ConvertErrorApiToBusinessResult(errorsResult, error.Code, error.Message, farmLaborTeam);
        }

        return errorsResult;
    }

    internal void ClearCache()
    {
        // Only the third provider's cache is cleared. The static harvest-year date cache is kept.
        LookupThirdDataProvider.ClearCache();
    }
}
