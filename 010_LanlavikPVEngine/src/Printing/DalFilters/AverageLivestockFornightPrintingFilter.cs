using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the AverageLivestockFornight print.
	/// </summary>
	public class AverageLivestockFornightPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> AverageLivestockIds { get; set; }

		#endregion
	}
}
