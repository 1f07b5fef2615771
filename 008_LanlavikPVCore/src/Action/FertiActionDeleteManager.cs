/*
 * Specializes action deletion for fertilization: confirmation texts name actions by operation
 * label and start date, and deletion uses the AdvisedOrActionOperation mode.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Action
{
  public class FertiActionDeleteManager : ActionDeleteManager
  {
    public FertiActionDeleteManager(ReadOnlyCollection<ActionView> deletedItems) : base(deletedItems)
    {

    }

    /// <summary>
    /// Picks the message by count: one item, up to five listed by name, or more than five reported
    /// only by their number; for example, eight items give the large-list text with 8.
    /// </summary>
    public override string GetDeleteRequestMessage(bool withReadOnlyItems)
    {
      if (_deletedItems.Count == 1)
      {
        return string.Format(ApplicationResources.Instance.GetString("Core.Action.Message.ConfirmDeleteOneEntityInFerti"), GetActionDeleteName(_deletedItems.First()));
      }
      if (_deletedItems.Count <= 5)
      {
        var deletedItemNames = new List<string>();
        string itemsString = string.Empty;
        foreach (ActionView deletedItem in _deletedItems)
        {
          deletedItemNames.Add(GetActionDeleteName(deletedItem));
        }
        if (deletedItemNames.Count > 0)
        {
          // Several names become a bulleted block: A, B and C give a line break, then " - A", " -
          // B" and " - C" each on its own line, then a closing line break.
          if (deletedItemNames.Count > 1) itemsString = "\n - ";
          itemsString += string.Join("\n - ", deletedItemNames.ToArray());
          if (deletedItemNames.Count > 1) itemsString += "\n";
        }
        return string.Format(ApplicationResources.Instance.GetString("Core.Action.Message.ConfirmDeleteSmallListInFerti"), itemsString);
      }
      return string.Format(ApplicationResources.Instance.GetString("Core.Action.Message.ConfirmDeleteLargeListInFerti"), _deletedItems.Count);
    }

    private string GetActionDeleteName(ActionView view)
    {
      // With a start date, the label is formatted together with the short date; otherwise the
      // operation label alone is used.
      if (view.ActionDescription.StartingDate != null) return string.Format(ApplicationResources.Instance.GetString("Core.Action.Message.FertiActionNamingWithDate"), view.OperationLabel, view.ActionDescription.StartingDate.Value.ToShortDateString());
      return view.OperationLabel;
    }

    protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
    {
      // Ignores the inherited DeleteMode setting and always deletes with AdvisedOrActionOperation.
      ServiceProviderHelper<IInputActionService>.Instance.DeleteActions(ids, ActionDeleteMode.AdvisedOrActionOperation, out businessResult);
    }
  }
}
