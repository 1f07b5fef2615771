using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Operation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Apparie 1 ou + actions réalisées avec une action planifiée ou préconisée ou recommandée
	/// </summary>
	public class CompleteRealizedMatcher
	{
		/// <summary>
		/// Realized actions to match against; each derived set below is built lazily from this
		/// collection on first use.
		/// </summary>
		IReadOnlyCollection<Common.Action.Action> _realizeds;
		HashSet<Guid> _realizedFarmGroupIds;
		HashSet<Guid> _realizedHarvestYearIds;
		HashSet<Guid> _realizedPlotIds;
		IntervalTree<DateTime, object> _realizedDates;
		HashSet<int> _realizedOperationsKinds;

		/// <summary>
		/// Actions réalisées traitées par le matcher
		/// </summary>
		public IReadOnlyCollection<Common.Action.Action> Realizeds
		{
			get { return _realizeds; }
			set
			{
				// Replacing the collection clears every cached set, so the next Match rebuilds
				// them from the new actions.
				_realizeds = value;
				_realizedFarmGroupIds = null;
				_realizedHarvestYearIds = null;
				_realizedPlotIds = null;
				_realizedDates = null;
				_realizedOperationsKinds = null;
			}
		}

		/// <summary>
		/// Opérations indexées par leur Id, pour retrouver le type d'opération.
		/// </summary>
		public IReadOnlyDictionary<Guid, LookupOperation> Operations { get; set; }

		/// <example>
		/// Props optionnelles, par défaut elles filtrent sur StatusId.
		/// </example>
		public bool AnyPlanned { get; set; }
		public bool AnyAdvised { get; set; }
		
		/// <summary>
		/// Nullable car 100% optionnel.
		/// </summary>
		public Guid? ThirdId { get; set; }

		/// <summary>
		/// Indique si l'action réalisée peut être appariée à l'action planifiée
		/// </summary>
		public static bool AreAssociable(Common.Action.Action realized, Common.Action.Action planned)
		{
			// Single-action matcher with both status shortcuts on, so a planned or advised action
			// skips the plot, date and operation-kind checks.
			var matcher = new CompleteRealizedMatcher
			{
				AnyPlanned = true,
				AnyAdvised = true,
				Realizeds = realized.Yield().ToList()
			};
			return matcher.Match(planned);
		}

		/// <summary>
		/// Checks run cheapest first and stop at the first failure; harvest year, farm group and
		/// third always apply, even when the status shortcut then returns true.
		/// </summary>
		public bool Match(Common.Action.Action planned)
		{
			if (!HaveHarvestYearAnyRealized(planned))
			{
				return false;
			}

			if (!HaveFarmGroupAnyRealized(planned))
			{
				return false;
			}

			if (!HaveThird(planned))
			{
				return false;
			}

			// Must stay after the harvest year, farm group and third checks: an unfiltered planned
			// or advised action still has to pass those three.
			if (IsStatusUnfiltered(planned))
			{
				return true;
			}

			if (!HavePlotAnyRealized(planned))
			{
				return false;
			}

			if (!HaveNearRealizedsDate(planned))
			{
				return false;
			}

			if (!HaveOperationKindAnyRealized(planned))
			{
				return false;
			}

			return true;
		}

		bool HaveFarmGroupAnyRealized(Common.Action.Action planned)
		{
			if (_realizedFarmGroupIds == null)
			{
				_realizedFarmGroupIds = new HashSet<Guid>(_realizeds.Select(item => item.ActionDescription.FarmGroupId));
			}

			return _realizedFarmGroupIds.Contains(planned.ActionDescription.FarmGroupId);
		}

		bool HaveHarvestYearAnyRealized(Common.Action.Action planned)
		{
			if (_realizedHarvestYearIds == null)
			{
				_realizedHarvestYearIds = new HashSet<Guid>(_realizeds.Select(item => item.ActionDescription.HarvestYearId));
			}

			return _realizedHarvestYearIds.Contains(planned.ActionDescription.HarvestYearId);
		}

		bool HavePlotAnyRealized(Common.Action.Action planned)
		{
			if (_realizedPlotIds == null)
			{
				// Uses ActionPlots when present, otherwise the initial plot ids, so an action with
				// no plots never matches.
				_realizedPlotIds = new HashSet<Guid>(_realizeds.SelectMany(item => GetPlotIds(item)));
			}

			if (!GetPlotIds(planned).Any(id => _realizedPlotIds.Contains(id)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Les actions planifiées / préconisées sont acceptées sans autre filtre si demandé
		/// </summary>
		bool IsStatusUnfiltered(Common.Action.Action planned)
		{
			var status = (ActionStatuses)planned.ActionDescription.ActionStatusId;
			if (AnyPlanned && status == ActionStatuses.Planned)
			{
				return true;
			}

			if (AnyAdvised && status == ActionStatuses.Advised)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// La date / date intial de la plannif / préco. doit apparier une date réalisée
		/// </summary>
		bool HaveNearRealizedsDate(Common.Action.Action planned)
		{
			if (_realizedDates == null)
			{
				// Each realized start date is widened to [date - 15 days, date + 16 days), about a
				// fortnight either side. StartingDate.Value throws if a realized action has no
				// start date.
				_realizedDates = new IntervalTree<DateTime, object>();
				// Le StartingDate.Value est pour dates planif. => + ou - une quinzaine
				_realizedDates.Reset(_realizeds.Select(item => IntervalTree.MakeItem(item.ActionDescription.StartingDate.Value.AddDays(-15), item.ActionDescription.StartingDate.Value.AddDays(16), null as object)));
			}

			// On prend le plan le jour donné
			var interval = Interval.Make(planned.ActionDescription.StartingDate.Value, planned.ActionDescription.StartingDate.Value.AddDays(1));

			// The planned day [date, date + 1 day) only has to overlap one realized window; for a
			// realized action on the 20th, a plan from the 5th to the 5th of the following
			// fortnight matches.
			if (!_realizedDates.Find(interval).Any())
			{
				return false;
			}

			return true;
		}

		bool HaveOperationKindAnyRealized(Common.Action.Action planned)
		{
			// With no Operations set, this filter accepts every action.
			if (Operations == null)
			{
				return true;
			}

			if (_realizedOperationsKinds == null)
			{
				// Operations must contain every OperationId of the realized and planned actions,
				// or the dictionary indexer throws.
				_realizedOperationsKinds = new HashSet<int>(_realizeds.Select(item => Operations[item.ActionDescription.OperationId].OperationKindId));
			}

			if (!_realizedOperationsKinds.Contains(Operations[planned.ActionDescription.OperationId].OperationKindId))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// L'action doit contenir le tiers ThirdId
		/// </summary>
		bool HaveThird(Common.Action.Action planned)
		{
			// With no ThirdId set, this filter accepts every action.
			if (!ThirdId.HasValue)
			{
				return true;
			}

			if (!planned.ActionThirds.Select(item => item.ProdFactId).Contains(ThirdId.Value))
			{
				return false;
			}

			return true;
		}

		static IEnumerable<Guid> GetPlotIds(Common.Action.Action action)
		{
			if (action.ActionPlots != null)
			{
				return action.ActionPlots.Select(item => item.PlotId);
			}

			return action.ActionDescription.InitialPlotsIds;
		}
	}
}
