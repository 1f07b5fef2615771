using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotCalculatedProperties print.
	/// </summary>
	public class PlotCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<int> ActionStatusIds { get; set; }

		/// <summary>The TFI columns are computed (France only, and by the user's kind).</summary>
		public bool CanComputeTfi { get; set; }

		/// <summary>Divisor turning a drench volume into the printed unit.</summary>
		public decimal DrenchVolumeUnitConversion { get; set; }

		public DateTime? EndingDate { get; set; }

		public Guid HarvestYearId { get; set; }

		public bool IsUndersownActionIncluded { get; set; }

		public int? PeriodKindId { get; set; }

		public Guid? PlotId { get; set; }

		public List<Guid> SelectedPlotIds { get; set; }

		public DateTime? StartingDate { get; set; }

		/// <summary>Divisor turning a surface in square metres into the printed unit (10000 for hectares).</summary>
		public decimal SurfaceUnitConversion { get; set; }

		#endregion
	}
}
