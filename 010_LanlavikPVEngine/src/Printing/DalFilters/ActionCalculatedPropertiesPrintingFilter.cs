using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ActionCalculatedProperties print.
	/// </summary>
	public class ActionCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public int? AmountKindId { get; set; }

		public Guid? DecisionMakerId { get; set; }

		public Guid? FarmId { get; set; }

		#endregion
	}
}
