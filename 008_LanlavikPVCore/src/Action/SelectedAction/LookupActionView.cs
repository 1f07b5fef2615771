/*
 * Exposes a LookupAction entity as a bindable view. Each stored field is read and written through
 * a static EntityValueProperty descriptor built with that field's name. Two computed properties
 * turn the integer ActionStatusId into an icon resource key and a localized label, and both
 * resolve the status the same way. An id equal to NonRealise is used as is, and any other id is
 * converted through EnumHelperPV from its invariant-culture string.
 */
using Lanlavik.PV.Common.Action;
using System;
using System.Globalization;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Action.SelectedAction
{
  public class LookupActionView : EntityViewBase<LookupAction>
  {
    /// <summary>
    /// Static descriptor that pairs the LookupAction entity type with this view type. Being static,
    /// it is shared by every instance of the view.
    /// </summary>
    public static readonly EntityInstanceProperty<LookupAction, LookupActionView> LookupActionViewInstance = new EntityInstanceProperty<LookupAction, LookupActionView>();

    public string ActionStatusIcon
    {
      get
      {
        // The result stays null for NonRealise and for any status not matched below, so bindings
        // get no icon for those cases.
        String iconLabel = null;
        ActionStatuses actionStatus = ActionStatuses.NonRealise;
        // NonRealise skips the EnumHelperPV conversion. Any other id is formatted with the
        // invariant culture, so the digits handed to the conversion do not depend on the current
        // culture.
        if (this.ActionStatusId != (int)ActionStatuses.NonRealise)
        {
          actionStatus = EnumHelperPV.EnumValueOf<ActionStatuses>(this.ActionStatusId.ToString(CultureInfo.InvariantCulture));
        }
        switch (actionStatus)
        {
          case ActionStatuses.Realise:
            iconLabel = "IconeIntervRealise";
            break;

          case ActionStatuses.Prevu:
            iconLabel = "IconeIntervPrevu";
            break;

          case ActionStatuses.Conseille:
            iconLabel = "IconeFlatNPK";
            break;
        }
        return iconLabel;
      }
    }

    /// <summary>
    /// Return the label of the action status
    /// </summary>
    public string ActionStatusLabel
    {
      get
      {
        // Resolution matches ActionStatusIcon, but here NonRealise and any unmatched status give
        // an empty string instead of null. The three handled statuses map to resource keys under
        // Core.Action.InputActionForm.
        ActionStatuses actionStatus = ActionStatuses.NonRealise;
        if (this.ActionStatusId != (int)ActionStatuses.NonRealise)
        {
          actionStatus = EnumHelperPV.EnumValueOf<ActionStatuses>(this.ActionStatusId.ToString(CultureInfo.InvariantCulture));
        }
        switch (actionStatus)
        {
          case ActionStatuses.Realise:
            return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Realized");

          case ActionStatuses.Prevu:
            return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Planned");

          case ActionStatuses.Conseille:
            return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Advice");

          default:
            return "";
        }
      }
    }

    public Guid ActionId
    {
       // Reads and writes go through ActionIdProperty, whose name string matches the property
       // name. The other stored properties below follow the same pattern, so a field rename must
       // also change the descriptor string.
       get { return GetValue(ActionIdProperty); }
       set { SetValue(ActionIdProperty, value); }
    }
    public static readonly EntityValueProperty<LookupAction, LookupActionView, Guid> ActionIdProperty = new EntityValueProperty<LookupAction, LookupActionView, Guid>("ActionId");

    /// <summary>
    /// Both StartingDate and EndingDate are nullable, so an action may carry either date, both or
    /// neither.
    /// </summary>
    public System.Nullable<System.DateTime> StartingDate
    {
       get { return GetValue(StartingDateProperty); }
       set { SetValue(StartingDateProperty, value); }
    }
    public static readonly EntityValueProperty<LookupAction, LookupActionView, System.Nullable<System.DateTime>> StartingDateProperty = new EntityValueProperty<LookupAction, LookupActionView, System.Nullable<System.DateTime>>("StartingDate");

    public System.Nullable<System.DateTime> EndingDate
    {
       get { return GetValue(EndingDateProperty); }
       set { SetValue(EndingDateProperty, value); }
    }
    public static readonly EntityValueProperty<LookupAction, LookupActionView, System.Nullable<System.DateTime>> EndingDateProperty = new EntityValueProperty<LookupAction, LookupActionView, System.Nullable<System.DateTime>>("EndingDate");

    public int Duration
    {
       get { return GetValue(DurationProperty); }
       set { SetValue(DurationProperty, value); }
    }
    public static readonly EntityValueProperty<LookupAction, LookupActionView, int> DurationProperty = new EntityValueProperty<LookupAction, LookupActionView, int>("Duration");

    public string OperationName
    {
       get { return GetValue(OperationNameProperty); }
       set { SetValue(OperationNameProperty, value); }
    }
    public static readonly EntityValueProperty<LookupAction, LookupActionView, string> OperationNameProperty = new EntityValueProperty<LookupAction, LookupActionView, string>("OperationName");

    /// <summary>
    /// Raw status integer. ActionStatusIcon and ActionStatusLabel resolve it on every read, and
    /// neither caches the result.
    /// </summary>
    public int ActionStatusId
    {
       get { return GetValue(ActionStatusIdProperty); }
       set { SetValue(ActionStatusIdProperty, value); }
    }
    public static readonly EntityValueProperty<LookupAction, LookupActionView, int> ActionStatusIdProperty = new EntityValueProperty<LookupAction, LookupActionView, int>("ActionStatusId");

    public string Comment
    {
       get { return GetValue(CommentProperty); }
       set { SetValue(CommentProperty, value); }
    }
    public static readonly EntityValueProperty<LookupAction, LookupActionView, string> CommentProperty = new EntityValueProperty<LookupAction, LookupActionView, string>("Comment");
  }
}
