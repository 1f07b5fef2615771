using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the AverageLivestock print.
	/// </summary>
	public class AverageLivestockPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public List<Guid> AverageLivestockIds { get; set; }

		#endregion
	}
}
