/*
 * Drives a lookup of LookupThird entities: LoadEntities fetches them from LookupThirdDataProvider,
 * and in dialog mode it first derives Params.ThirdCategories from the labor kinds, IsWorkProvider
 * and InputKind. The constructor hooks the farm group and farm labor team sub-lookups, so each is
 * seeded from this module's Params when it initializes. The right-type properties fire a footer
 * notifier at Global level and then check a function-manager creation right. The two add commands
 * open modal input forms and notify again with the new entity's id. _farmGroupIdsToDisplay and
 * _farmLaborTeamLookupContext are state shared by filtering, clearing and re-initialization.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLaborTeam;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third;


public class LookupThirdModule : LookupModuleBase<LookupThirdModule, LookupThird, LookupThirdView, Guid, LookupThirdFilter, LookupThirdFilterView>
{
    /// <summary>
    /// Snapshot of the farm group ids filled on first read of FarmGroupIdsToDisplay. OnInitialize
    /// sets it back to null, so the next read takes the then-current Params.FarmGroupIds.
    /// </summary>
    List<Guid> _farmGroupIdsToDisplay;
    /// <summary>
    /// Created once in the constructor. LoadEntities applies its filtering, ClearFilters and
    /// OnInitialize clear it, and the team sub-lookup's Initialize handler reads HarvestYearId and
    /// FarmGroupIds from it.
    /// </summary>
    readonly FarmLaborTeamLookupContext _farmLaborTeamLookupContext;

    public LookupThirdModule()
    {
        // When the Items list is built, ItemsProperty_Created may move the cursor to the first
        // item.
        ItemsProperty.Created += ItemsProperty_Created;
        // Registers on the farm group lookup's events for the FarmGroupIds filter property, so
        // that lookup is seeded by LookupThirdModule_Initialize.
        LookupFarmGroupModule.LookupEvents[LookupThirdFilterView.FarmGroupIdsProperty].Initialize += LookupThirdModule_Initialize;
        // The provider is passed as a factory, so InstanceFor runs when the context calls it, not
        // at construction.
        _farmLaborTeamLookupContext = FarmLaborTeamLookupContext.Create(() => InstanceFor<LookupFarmLaborTeamDataProvider>(LookupFarmLaborTeamDataProvider.Description), null, null);
        LookupFarmLaborTeamModule.LookupEvents[LookupThirdFilterView.FarmLaborTeamIdProperty].Initialize += LookupFarmLaborTeam_Initialize;
    }

    private void LookupThirdModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
    {
        if (e.FilterParams != null)
        {
            // With filter params present, the farm group lookup loads only automatically and
            // starts with no filter text.
            e.Params.LoadingLevel = LoadingLevel.OnlyAutomatic;
            e.Params.FilterValue = string.Empty;
        }
        else if (e.CurrentTrigger == InitializeTrigger.Cleared)
        {
            // init des valeurs (et directement coché + on recherche uniquement des elements cochés)
            e.Params.LoadingLevel = LoadingLevel.OnlyChecked;
            // The ticked keys come from the current Params.FarmGroupIds, while the rows loaded
            // come from the snapshot. Example: snapshot {A,B,C} and current {A} load A, B and C,
            // with only A checked.
            e.Params.SelectedKeys = [.. Params.FarmGroupIds ?? Enumerable.Empty<Guid>()];
            e.Params.IdsToLoad = [.. FarmGroupIdsToDisplay];
        }
    }

    private void ItemsProperty_Created(object sender, Lanlavik.Windows.Data.PropertyDescription.ListPropertyEventArgs<LookupThirdView> e)
    {
        // With no selection, the first item is made current so the list does not open without a
        // current row.
        if (SelectedKeys == null || !SelectedKeys.Any())
        {
            Items.MoveCurrentToFirst();
        }
    }


    #region Données

    #region Commandes


    public static readonly ViewCommandProperty<LookupThirdModule> AddFarmLaborCommandProperty =
        new("AddFarmLaborCommand",
            AddFarmLaborCommandProperty_Execute);

    public ViewCommand AddFarmLaborCommand => GetValue<ViewCommand>(AddFarmLaborCommandProperty);

    /// <summary>
    /// The first notification, at Entity level, lets listeners set CancelAdd and options such as
    /// LockFarmLaborKinds. The same args object is reused for the second notification, which
    /// happens only after a confirmed save.
    /// </summary>
    static void AddFarmLaborCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupThirdModule> e)
    {
        FarmLaborFooterNotifierEventArgs footerNotifierArgs = new()
        {
            NotifierLevel = FooterNotifierLevel.Entity // Rights
        };

        e.EntityView.InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notify(footerNotifierArgs);

        if (!footerNotifierArgs.CancelAdd)
        {
            InputFarmLaborModule inputFarmLaborModule = new()
            {
                Filter = new DefaultFilterSettings(),
            };
            // The form starts from a new DefaultFilterSettings that takes the values of
            // PVContextManager.DefaultFilterSettings through Copy.
            inputFarmLaborModule.Filter.Copy(PVContextManager.DefaultFilterSettings);
            inputFarmLaborModule.NewFarmLabor(footerNotifierArgs);

            InputFarmLaborDetailControl inputFarmLaborControl = new();

            inputFarmLaborControl.DataContext = inputFarmLaborModule.CurrentItems;

            string title = string.Empty;
            // LockFarmLaborKinds set by a listener switches the title to the new-farmer text.
            if (footerNotifierArgs.LockFarmLaborKinds)
                title = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.NewFarmerTitle");
            else
                title = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.NewFarmLaborTitle");

            UIModalForm inputForm = new(inputFarmLaborModule, inputFarmLaborControl, title);

            // Both conditions must hold: a dialog closed with OK but leaving Id as Guid.Empty
            // sends no Specific notification.
            if (inputForm.ShowDialog(false) == DialogResult.OK && inputFarmLaborModule.CurrentItems.CurrentItem.Id != Guid.Empty)
            {
                footerNotifierArgs.NotifierLevel = FooterNotifierLevel.Specific;
                footerNotifierArgs.AddedEntityId = inputFarmLaborModule.CurrentItems.CurrentItem.Id;
                e.EntityView.InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notify(footerNotifierArgs);
            }
        }
    }


    public static readonly ViewCommandProperty<LookupThirdModule> AddRecipientThirdCommandProperty =
        new("AddRecipientThirdCommand",
            AddRecipientThirdCommandProperty_Execute);

    public ViewCommand AddRecipientThirdCommand => GetValue<ViewCommand>(AddRecipientThirdCommandProperty);

    /// <summary>
    /// The Entity-level notification is read for IsOnlyCompanyThird, which picks both the input
    /// mode and the form title before the new record is created.
    /// </summary>
    static void AddRecipientThirdCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupThirdModule> e)
    {
        string title;
        Third.ExternalThird.ExternalThirdFooterNotifierEventArgs args = new() { NotifierLevel = FooterNotifierLevel.Entity };
        e.EntityView.InstanceFor<UINotifier<Third.ExternalThird.ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(args);
        Third.ExternalThird.InputExternalThirdModule externalThirdModule = new();
        if (args.IsOnlyCompanyThird)
        {
            externalThirdModule.Mode = ExternalThirdMode.AddCompanyThird;
            title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.AddCompanyExternalThirdTitle");
        }
        else
        {
            externalThirdModule.Mode = ExternalThirdMode.AddFarmThird;
            title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.AddFarmExternalThirdTitle");
        }
        externalThirdModule.NewExternalThird(args);
        Third.ExternalThird.InputExternalThirdDetailControl detailControl = new();
        detailControl.DataContext = externalThirdModule.CurrentItems;
        UIModalForm inputForm = new(externalThirdModule, detailControl, title);
        if (inputForm.ShowDialog() == DialogResult.OK && externalThirdModule.CurrentItems.CurrentItem.Id != Guid.Empty)
        {
            args.NotifierLevel = FooterNotifierLevel.Specific;
            args.AddedEntityId = externalThirdModule.CurrentItems.CurrentItem.Id;
            // The lookup provider's cache is cleared before the Specific notification, so a reload
            // triggered by listeners can include the newly added third.
            e.EntityView.InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).ClearCache();
            e.EntityView.InstanceFor<UINotifier<Third.ExternalThird.ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(args);
        }
    }



    #endregion Données


    #region Propriétés


    /// <summary>
    /// Each read fires a Global-level notification. It returns RW only when a listener leaves
    /// CanExecute true and IsRightTypeCreation passes for "23"; otherwise it returns None.
    /// </summary>
    public RightType CanAddFarmExternalThirdOverrideRightType
    {
        get
        {
            Third.ExternalThird.ExternalThirdFooterNotifierEventArgs args = new() { NotifierLevel = FooterNotifierLevel.Global }; // Rights
            InstanceFor<UINotifier<Third.ExternalThird.ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(args);
            return args.CanExecute && FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "23") ? RightType.RW : RightType.None;
        }
    }

    /// <summary>
    /// HideAddFooter true returns None without firing the notifier. Otherwise the lambda runs at
    /// once and applies the CanExecute and creation-right test with "21".
    /// </summary>
    public RightType CanAddOverrideRightType => Params?.HideAddFooter == true
            ? RightType.None
            : ((Func<RightType>)(() =>
            {
                FarmLaborFooterNotifierEventArgs args = new() { NotifierLevel = FooterNotifierLevel.Global }; // Rights
                InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notify(args);
                return args.CanExecute && FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "21") ? RightType.RW : RightType.None;
            }))();

    /// <summary>
    /// Computed the same way as CanAddFarmExternalThirdOverrideRightType, with the same notifier
    /// and "23".
    /// </summary>
    public RightType CanAddRecipientOverrideRightType
    {
        get
        {
            Third.ExternalThird.ExternalThirdFooterNotifierEventArgs args = new() { NotifierLevel = FooterNotifierLevel.Global }; // Rights
            InstanceFor<UINotifier<Third.ExternalThird.ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(args);
            // Demande identique pour l'instant pour Add d'un UAC que d'un exploitant
            return args.CanExecute && FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "23") ? RightType.RW : RightType.None;
        }
    }

    /// <summary>
    /// Reads the header label from the farm group display info for "21", the same call
    /// FarmGroupOverrideRightType uses for its right.
    /// </summary>
    public string FarmGroupLabel => FunctionManagerClientHelper.GetFarmGroupDisplayInfo(Windows.Rights.FunctionManager.Instance, "21").FarmGroupHeaderLabel;

    /// <summary>
    /// The farm group filter is hidden (None) for PersonIndependent, FarmerLaborTeam, Farmer and
    /// PersonDriver. Every other input kind takes the right from the function manager.
    /// </summary>
    public RightType FarmGroupOverrideRightType =>
        Params.InputKind == InputKinds.PersonIndependent
        || Params.InputKind == InputKinds.FarmerLaborTeam
        || Params.InputKind == InputKinds.Farmer
        || Params.InputKind == InputKinds.PersonDriver
        ? RightType.None
        : FunctionManagerClientHelper.GetFarmGroupDisplayInfo(Windows.Rights.FunctionManager.Instance, "21").FarmGroupRightType;


    /// <summary>
    /// A null Params.FarmGroupIds gives an empty list, so callers never see null.
    /// </summary>
    List<Guid> FarmGroupIdsToDisplay => _farmGroupIdsToDisplay ??= Params.FarmGroupIds?.ToList() ?? [];

    /// <summary>
    /// The filter panel shows only when IsFilterShown is true and at least one of the labor-kind or
    /// farm-group filters has a right other than None. With InputKind Farmer both are None, so the
    /// panel stays collapsed.
    /// </summary>
    public Visibility FilterVisibility => Params.IsFilterShown == true && (FarmLaborKindOverrideRightType != RightType.None || FarmGroupOverrideRightType != RightType.None) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The work-provider filter is editable only for PersonIndependent, FarmerLaborTeam and
    /// PersonDriver, the kinds for which the farm group filter is also hidden.
    /// </summary>
    public RightType WorkProviderOverrideRightType =>
        Params.InputKind == InputKinds.PersonIndependent
        || Params.InputKind == InputKinds.FarmerLaborTeam
        || Params.InputKind == InputKinds.PersonDriver
            ? RightType.RW
            : RightType.None;

    /// <summary>
    /// The labor-kind filter is hidden only for Farmer and is editable for every other kind.
    /// </summary>
    public RightType FarmLaborKindOverrideRightType => Params.InputKind == InputKinds.Farmer ? RightType.None : RightType.RW;


    /// <inheritdoc />
    public string Title => ApplicationResources.Instance.GetString(Params.InputKind == InputKinds.Farmer ? "Core.Third.FarmLabor.InputFarmLaborForm.FarmerModalLookupTitle" : "Core.Third.FarmLabor.InputFarmLaborForm.FarmLaborModalLookupTitle");


    #endregion Propriétés


    #region Méthodes privées et protégées


    /// <inheritdoc/>
    protected override IEnumerable<LookupThirdView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
    {
        // The error message is enabled only once the criteria text reaches the entity's minimum
        // length. With a minimum of 3, "ab" gives false and "abc" gives true.
        options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
        return base.Filter(param, options, out autocompletion);
    }

    /// <inheritdoc />
    protected override IEnumerable<LookupThird> LoadEntities()
    {
        // Categories are derived only in Dialog mode. BeginEdit and EndEdit group the category and
        // team-filter changes on Params.
        if (CurrentKind.UIMode == LookupUIMode.Dialog)
        {
            Params.BeginEdit();

            // The mapping works as follows. With labor kinds set, IsWorkProvider 1 gives
            // LaborExternal, else LaborCompany. With no kinds, IsWorkProvider 1 gives
            // WorkProvider. Otherwise Farmer, FarmerLaborTeam, PersonDriver or Recipient gives
            // LaborExternal, and any other kind gives LaborCompany.
            if (Params.FarmLaborKinds != FarmLaborKinds.None)
                Params.ThirdCategories = Params.IsWorkProvider == 1 ? ThirdCategories.LaborExternal : ThirdCategories.LaborCompany;
            else
                Params.ThirdCategories = Params.IsWorkProvider == 1 ? ThirdCategories.WorkProvider :
                    Params.InputKind is InputKinds.Farmer
                    or InputKinds.FarmerLaborTeam
                    or InputKinds.PersonDriver
                    or InputKinds.Recipient ? ThirdCategories.LaborExternal : ThirdCategories.LaborCompany;

            _farmLaborTeamLookupContext.ApplyFiltering(Params);

            Params.EndEdit();
        }

        // The provider is given Params.UpdatingEntity. Business violations are thrown instead of
        // returning a partial list.
        IEnumerable<LookupThird> thirdViews = InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(Params.UpdatingEntity, out BusinessResult result);
        if (result.HasViolations())
        {
            ThrowBusinessResult(result);
        }

        return thirdViews;
    }

    /// <inheritdoc />
    protected override LookupThird KeyToEntity(Guid key) => InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntity(key);


    /// <inheritdoc />
    protected override string ViewToText(LookupThirdView view) => string.IsNullOrEmpty(view.Entity.FirstName)
            ? view.Entity.Name
            : view.Entity.Name + " " + view.Entity.FirstName;

    /// <inheritdoc />
    public override void ClearFilters()
    {
        // Farm groups go back to the snapshot taken from the initial params, not to an empty set.
        Params.FarmGroupIds = [.. FarmGroupIdsToDisplay];
        Params.FarmLaborKinds = FarmLaborKinds.None;
        Params.ThirdCategories = ThirdCategories.None;
        // The team context is cleared only when a team was actually selected.
        if (Params.FarmLaborTeamId.HasValue)
        {
            Params.FarmLaborTeamId = null;
            _farmLaborTeamLookupContext.Clear();
        }
        // With IsWorkProvider 0, the next dialog load maps categories by labor kinds and InputKind
        // instead of WorkProvider.
        Params.IsWorkProvider = 0;
    }

    protected override void OnInitialize(InitializeTrigger trigger, ref object param)
    {
        // The base initialization runs first. The snapshot and team context are then reset, so the
        // next lookups rebuild them from the new Params.
        base.OnInitialize(trigger, ref param);
        _farmGroupIdsToDisplay = null;
        _farmLaborTeamLookupContext.Clear();
    }

    #region Equipe


    public RightType FarmLaborTeamOverrideRightType
    {
        get
        {
            // The result is checked before Value is read, so a failing result is handled before
            // its value is returned.
            BusinessResult<RightType> result = _farmLaborTeamLookupContext.GetOverrideRightType(Params);
            CheckBusinessResult(result);
            return result.Value;
        }
    }

    private void LookupFarmLaborTeam_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmLaborTeamFilter> e)
    {
        // The context is initialized from both this module's Params and the team lookup's filter.
        // Violations are thrown before the filter is changed.
        BusinessResult result = _farmLaborTeamLookupContext.Initialize(Params, e.Params);
        if (result.HasViolations())
        {
            ThrowBusinessResult(result);
        }

        // The team lookup's HarvestYearId and FarmGroupIds are taken from the context just
        // initialized, not copied straight from Params.
        e.Params.HarvestYearId = _farmLaborTeamLookupContext.HarvestYearId;
        e.Params.FarmGroupIds = _farmLaborTeamLookupContext.FarmGroupIds;
    }


    #endregion Equipe


    #endregion Méthodes privées et protégées

    #endregion Données
}
