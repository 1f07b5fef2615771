using Lanlavik.PV.Common.List.Claim;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Core.List;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Lanlavik.PV.Core.List.Claim
{
  /// <summary>
  /// Represents the lookup claim module.
  /// </summary>
  public class LookupClaimModule : UICustomLookupModule<LookupClaimModule, LookupClaim, LookupClaimView, Guid, LookupClaimFilter>
  {
    private List<SortedColumn> _sortColumns;

    /// <summary>
    /// Initializes a new instance of the <see cref="LookupClaimModule"/> class.
    /// </summary>
    public LookupClaimModule()
    {
      Manager.LoadFormatState += new EventHandler<FormatStateEventArgs>(Manager_LoadFormatState);
    }

    #region Loading

    /// <summary>
    /// Restores the saved sort columns from the main format state into the sort column list.
    /// </summary>
    private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
    {
      BusinessResult result = null;
      // The result starts null and is filled by reference; it is checked only after the call.
      FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref result);
      if (result.HasViolations())
      {
        CheckBusinessResult(result);
      }
    }  
    #endregion

    #region Commands

    /// <summary>
    /// Gets the add claim command.
    /// </summary>
    /// <value>The add claim command</value>
    public ViewCommand AddClaimCommand
    {
      get { return GetValue(AddClaimCommandProperty); }
    }

    /// <summary>
    /// Represents the add claim command property.
    /// </summary>
    public static readonly ViewCommandProperty<LookupClaimModule> AddClaimCommandProperty = new ViewCommandProperty<LookupClaimModule>("AddClaimCommand",
        AddClaimCommandProperty_Execute);

    private static void AddClaimCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupClaimModule> e)
    {
      // The footer notifier is asked at level 3 before the dialog opens, and a listener can set
      // CancelAdd to stop the add.
      ClaimFooterNotifierEventArgs notifierEventArgs = new ClaimFooterNotifierEventArgs();
      notifierEventArgs.NotifierLevel = FooterNotifierLevel.LEVEL_3;
      e.EntityView.InstanceFor(ListFooterNotifierDescriptions.ClaimFooterNotifierDescription).Notify(notifierEventArgs);
      if (!notifierEventArgs.CancelAdd)
      {
        InputClaimModule module = new InputClaimModule();
        // A new item is added to the input module before the control is bound to its current
        // items.
        module.CurrentItems.Add();
        InputClaimDetailControl control = new InputClaimDetailControl();

        // The modal form owns the module and control for the dialog's lifetime and is disposed
        // when the block exits.
        control.DataContext = module.CurrentItems; using (UIModalForm form = new UIModalForm(module, control, ApplicationResources.Instance.GetString("Core.List.Claim.InputClaimForm.NewClaimTitle")))
        {
          if (form.ShowDialog(false) == DialogResult.OK)
          {
            // An empty id means no claim was created, so level 4 is sent only when a real id
            // exists.
            if (!GuidHelper.IsEqual(module.CurrentItems.CurrentItem.Id, Guid.Empty))
            {
              // Reusing the same event args passes any state set by listeners at level 3 on to
              // level 4.
              notifierEventArgs.NotifierLevel = FooterNotifierLevel.LEVEL_4;
              notifierEventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;
              e.EntityView.InstanceFor(ListFooterNotifierDescriptions.ClaimFooterNotifierDescription).Notify(notifierEventArgs);
            }
          }
        }
      }
    }
    #endregion

    #region Rights

    /// <summary>
    /// Create is granted only when a listener at level 2 allows it and the function manager reports
    /// creation rights for function "199"; otherwise NoRight.
    /// </summary>
    public RightType CanAddOverrideRightType
    {
      get
      {
        ClaimFooterNotifierEventArgs notifierEventArgs = new ClaimFooterNotifierEventArgs();
        notifierEventArgs.NotifierLevel = FooterNotifierLevel.LEVEL_2;
        this.InstanceFor(ListFooterNotifierDescriptions.ClaimFooterNotifierDescription).Notify(notifierEventArgs);
        if (notifierEventArgs.CanExecute &&
          Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "199"))
        {
          return RightType.Create;
        }
        else
        {
          return RightType.NoRight;
        }
      }
    }
    #endregion

    #region LookupBase


    /// <summary>
    /// Gives a string representation of current view.
    /// </summary>
    /// <param name="view">The current view.</param>
    /// <returns>A string representation of current view</returns>
    protected override string ViewToText(LookupClaimView view)
    {
      return view.Entity.Name;
    }

    /// <summary>
    /// Gives the entity of the specified key.
    /// </summary>
    /// <param name="key">The key of the entity to retrieve.</param>
    /// <returns>An entity</returns>
    protected override LookupClaim KeyToEntity(Guid key)
    {
      return InstanceFor(LookupClaimDataProvider.Description).GetEntity(key);
    }

    /// <summary>
    /// Loads the entities.
    /// </summary>
    /// <remarks>
    /// Loads the entities, using EntitiesToLoad and LoadingLevelForNewQuery data.
    /// </remarks>
    /// <returns>
    /// The entities
    /// </returns>

    protected override IEnumerable<LookupClaim> LoadEntities()
    {
      BusinessResult businessResult = null;
      // The lookup parameters entity is the filter; violations are checked before the result is
      // returned.
      var result = InstanceFor(LookupClaimDataProvider.Description).GetEntities(Params.Entity, out businessResult);
      CheckBusinessResult(businessResult);
      return result;
    }
    #endregion LookupBase
  }
}
