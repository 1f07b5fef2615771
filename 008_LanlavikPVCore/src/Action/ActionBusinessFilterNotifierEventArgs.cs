/*
 * Extends the business filter notifier arguments with the action info levels to apply.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Action
{
  public class ActionBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
  {
    public ActionInfoLevels ActionInfoLevels { get; set; } 
  }
}
