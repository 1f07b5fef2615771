using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the CadastralPlot print.
	/// </summary>
	public class CadastralPlotPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> CadastralPlotIds { get; set; }

		#endregion
	}
}
