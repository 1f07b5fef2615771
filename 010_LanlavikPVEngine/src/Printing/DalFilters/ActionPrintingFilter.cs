/*
 * Carries the selection criteria for the Action print as settable properties on top of
 * PrintingFilterBase, with no logic of its own.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Action print.
	/// </summary>
	public class ActionPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> ActionIds { get; set; }

		/// <summary>
		/// The Guid? criteria can be left null, while the enum-typed ones such as EVPPDestination
		/// always hold some value.
		/// </summary>
		public Guid? DecisionMakerId { get; set; }

		public Guid? ETAId { get; set; }

		public EVPPDestination EVPPDestination { get; set; }

		public Guid? FarmLaborId { get; set; }

		public FillingPlace FillingPlace { get; set; }

		public GoodProgressWork GoodProgressWork { get; set; }

		public PulveRinsingPlace PulveRinsingPlace { get; set; }

		public SupplyProvider SupplyProvider { get; set; }

		public SupplyTakePlace SupplyTakePlace { get; set; }

		public UsingAntiDriftNozzles UsingAntiDriftNozzles { get; set; }

		#endregion
	}
}
