/*
 * Deletes actions through the input action service, naming each item by its action name in
 * messages resolved under the Core.Action path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Action
{
  public class ActionDeleteManager : EntityDeleteManager<Common.Action.Action, ActionView, Guid>
  {
    /// <summary>
    /// Methode de suppression
    /// </summary>
    public ActionDeleteMode DeleteMode { get; set; } = ActionDeleteMode.ActionOperation;

    public ActionDeleteManager(ReadOnlyCollection<ActionView> deletedItems) : base(deletedItems) =>
      DeleteMessagesPath = "Core.Action";

    public ActionDeleteManager(UIListModule<Common.Action.Action, ActionView> module) : base(module) => DeleteMessagesPath = "Core.Action";
    
    protected override string GetName(ActionView view) => view.ActionName;

    /// <summary>
    /// Sends all selected ids in one call with the DeleteMode held at that moment, which is
    /// ActionOperation unless changed; the service reports the outcome through businessResult.
    /// </summary>
    protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult) =>
      ServiceProviderHelper<IInputActionService>.Instance.DeleteActions(ids, DeleteMode, out businessResult);
  }
}
