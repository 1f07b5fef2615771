using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the AverageLivestockEffluent print.
	/// </summary>
	public class AverageLivestockEffluentPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public Guid AverageLivestock { get; set; }

		public List<Guid> FertilizerIds { get; set; }

		#endregion
	}
}
