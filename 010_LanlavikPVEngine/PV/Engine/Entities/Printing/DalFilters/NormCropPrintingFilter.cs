using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the NormCrop print.
	/// </summary>
	public class NormCropPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public List<Guid> NormCropIds { get; set; }

		#endregion
	}
}
