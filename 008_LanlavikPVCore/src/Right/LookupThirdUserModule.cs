namespace Lanlavik.PV.Core.Right
{
  using System;
  using System.Collections.Generic;
  using Lanlavik.Data;
  using Lanlavik.PV.Common;
  using Lanlavik.PV.Common.Right;
  using Lanlavik.PV.Common.Third.Company;
  using Lanlavik.PV.Common.Third.Farm;
  using Lanlavik.PV.Core.Third.Company;
  using Lanlavik.PV.Core.Third.Farm;
  using Lanlavik.Rights;
  using Lanlavik.Windows;
  using Lanlavik.Windows.Data;
  using Lanlavik.Windows.Lookups;
  using Lanlavik.Windows.Rights;
  using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

  /// <summary>
  /// View module.
  /// </summary>
  public class LookupThirdUserModule : UICustomLookupModule<LookupThirdUserModule, LookupThirdUser, LookupThirdUserView, Guid, LookupThirdUserFilter, LookupThirdUserFilterView>
  {
    #region Fields
    /// <summary>
    /// Cached after the first read, so a later change of function rights is not reflected until a
    /// new module is created.
    /// </summary>
    private string _farmGroupLabel;
    private List<Lanlavik.Data.FormatState.SortedColumn> _sortColumns;
    #endregion Fields

    #region Properties
    /// <summary>
    /// Gets the farm group label.
    /// </summary>
    /// <value>
    /// The farm group label.
    /// </value>
    public string FarmGroupLabel
    {
      get
      {
        if (this._farmGroupLabel == null)
        {
          // The farm-group label needs ViewAndChange on both functions "19" and "127"; a missing
          // function or any lesser right falls back to the plain farm label.
          if (FunctionManager.Instance.GetFunction("19") != null && FunctionManager.Instance.GetFunction("19").RightType == RightType.ViewAndChange &&
          FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType == RightType.ViewAndChange)
          {
            this._farmGroupLabel = ApplicationResources.Instance.GetString("Core.Right.InputRoleForm.FarmGroup");
          }
          else
          {
            this._farmGroupLabel = ApplicationResources.Instance.GetString("Core.Right.InputRoleForm.Farm");
          }
        }

        return this._farmGroupLabel;
      }
    }

    /// <summary>
    /// Gets the right type associated to Company override.
    /// </summary>
    public Rights.RightType CompanyOverrideRightType
    {
      get
      {
        // Only Producer and Provider solutions can unlock the override; every other customer kind
        // always gets Deny.
        if (FunctionManagerClientHelper.GetSolutionCustomerKind() == Lanlavik.PV.Common.CustomerKind.Producer ||
        FunctionManagerClientHelper.GetSolutionCustomerKind() == Lanlavik.PV.Common.CustomerKind.Provider)
        {
          // UserRoleKind is a flag set, so the Producer bit is tested alone and other bits may be
          // present too.
          if ((this.Params.UserRoleKind & UserRoleKinds.Producer) == UserRoleKinds.Producer)
          {
            return RightType.ViewAndChange;
          }
        }

        return RightType.Deny;
      }
    }

    /// <summary>
    /// Gets the right type associated to Farm override.
    /// </summary>
    public Rights.RightType FarmOverrideRightType
    {
      get
      {
        if (FunctionManagerClientHelper.GetSolutionCustomerKind() == Lanlavik.PV.Common.CustomerKind.Producer ||
        FunctionManagerClientHelper.GetSolutionCustomerKind() == Lanlavik.PV.Common.CustomerKind.Provider)
        {
          // Same rule as the company override, testing the Farm bit instead.
          if ((this.Params.UserRoleKind & UserRoleKinds.Farm) == UserRoleKinds.Farm)
          {
            return RightType.ViewAndChange;
          }
        }

        return RightType.Deny;
      }
    }

    /// <summary>
    /// Gets the filter override visibility.
    /// </summary>
    public System.Windows.Visibility FilterOverrideVisibility
    {
      get
      {
        // An explicit false hides the filter; true or no value falls through to the customer-kind
        // check, so true cannot force it visible on a Mixed solution.
        if (this.Params.ShowFilter.HasValue)
        {
          if (!this.Params.ShowFilter.Value)
          {
            return System.Windows.Visibility.Collapsed;
          }
        }

        if (FunctionManagerClientHelper.GetSolutionCustomerKind() == Lanlavik.PV.Common.CustomerKind.Mixed)
        {
          return System.Windows.Visibility.Collapsed;
        }

        return System.Windows.Visibility.Visible;
      }
    }
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="LookupThirdUserModule"/> class.
    /// </summary>
    public LookupThirdUserModule()
    {
      // These subscribe to static event tables, so each module instance stays referenced by them;
      // no unsubscribe appears here.
      LookupCompanyModule.LookupEvents[LookupThirdUserFilterView.CompanyIdsProperty]
           .Initialize += this.LookupThirdUserModule_Initialize;
      LookupFarmGroupModule.LookupEvents[LookupThirdUserFilterView.FarmGroupIdsProperty]
           .Initialize += this.LookupThirdUserModule_Initialize;
      this.Manager.LoadFormatState += this.Manager_LoadFormatState;
    }
    #endregion

    /// <summary>
    /// Handles the LoadFormatState event of the Manager control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="FormatStateEventArgs"/> instance containing the event data.</param>
    private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
    {
      BusinessResult businessResult = null;
      // The stored sort columns are updated in place through ref before any violation is raised.
      FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref this._sortColumns, ref businessResult);
      if (businessResult.HasViolations())
      {
        this.ThrowBusinessResult(businessResult);
      }
    }

    /// <summary>
    /// Handles the Initialize event for <see cref="LookupFarmGroupModule"/>.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    /// The <see cref="Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs{LookupFarmGroupFilter}"/> instance containing the event data.
    /// </param>
    private void LookupThirdUserModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
    {
      // Farm groups in this filter load at minimum detail to keep the picker light.
      e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Minimum;
    }

    /// <summary>
    /// Handles the Initialize event for companies of filterView
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LookupThirdUserModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
    {
      e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Minimum;
      // Companies also show their organisation so same-named companies can be told apart.
      e.Params.ShowOrganization = true;
    }

    /// <summary>
    /// Loads the entities.
    /// </summary>
    /// <returns>IEnumerable[[LookupThirdUser]].</returns>
    protected override IEnumerable<LookupThirdUser> LoadEntities()
    {
      BusinessResult businessResult;
      IEnumerable<LookupThirdUser> hashSet = this.InstanceFor<LookupThirdUserDataProvider>().GetEntities(this.Params.Entity, out businessResult);

      if (businessResult.HasViolations())
      {
        // When the result is too large, the partial set is swapped for an empty collection before
        // the violation is raised.
        if (businessResult.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
        {
          hashSet = new LookupThirdUserCollection();
        }

        this.ThrowBusinessResult(businessResult);
      }

      return hashSet;
    }

    /// <summary>
    /// Loads the entity from his key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>LookupThirdUser.</returns>
    protected override LookupThirdUser KeyToEntity(Guid key)
    {
      return this.InstanceFor<LookupThirdUserDataProvider>().GetEntity(key);
    }

    /// <summary>
    /// Views to text.
    /// </summary>
    /// <param name="view">The view.</param>
    /// <returns>System.String.</returns>
    protected override string ViewToText(LookupThirdUserView view)
    {
      // Only the last name is shown, so users sharing one look identical in the text box.
      return view.Entity.LastName;
    }

    /// <summary>
    /// Clears the filters.
    /// </summary>
    public override void ClearFilters()
    {
      // The lists are emptied rather than replaced, and a null list is left null.
      if (this.Params.CompanyIds != null)
      {
        this.Params.CompanyIds.Clear();
      }
      if (this.Params.FarmGroupIds != null)
      {
        this.Params.FarmGroupIds.Clear();
      }
    }
  }
}
