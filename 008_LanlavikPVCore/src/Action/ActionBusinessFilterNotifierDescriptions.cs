/*
 * Holds one lazily created, application-scoped description of a notifier that carries action
 * business filter arguments.
 */
using System;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Action
{
  public class ActionBusinessFilterNotifierDescriptions
  {
    private static ObjectDescription<UINotifier<ActionBusinessFilterNotifierEventArgs>> _actionBusinessFilterNotifierDescription;

    /// <summary>
    /// Built on first read with ObjectScope.Application; later reads return that same stored
    /// description.
    /// </summary>
    public static ObjectDescription<UINotifier<ActionBusinessFilterNotifierEventArgs>> ActionBusinessFilterNotifierDescription => _actionBusinessFilterNotifierDescription ?? (_actionBusinessFilterNotifierDescription = new ObjectDescription<UINotifier<ActionBusinessFilterNotifierEventArgs>>(ObjectScope.Application));
  }
}
