/*
 * Supplies the action view and, for a given support id, its plot view.
 */
using System;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Action
{
	public interface IActionDependencyInfo
	{
		ActionView GetActionView();

		ActionPlotView GetActionPlotView(Guid supportId);
	}
}
