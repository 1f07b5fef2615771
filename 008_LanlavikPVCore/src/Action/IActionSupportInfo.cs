/*
 * Exposes one support's plot and support ids, its actions, its selectability and surface, plus a
 * refresh method.
 */
using System;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Action
{
	public interface IActionSupportInfo
	{
		Guid ActionPlotId { get; }

		Guid PlotId { get; }

		Guid SupportId { get; }

		Lanlavik.Windows.Data.ListView<ActionView> Actions { get; }

		Lanlavik.PV.Common.Action.ActionCollection EntityActions { get; set; }

		bool IsSelectable { get; }

		decimal? SupportSurface { get; }

		void Refresh();
	}
}
