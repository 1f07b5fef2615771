using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Base of the filters handed to the printing data loaders.
	/// </summary>
	public abstract class PrintingFilterBase {
		#region Properties

		/// <summary>
		/// Names of the report fields the iteration reads; the loaders compute only the columns named here.
		/// </summary>
		public List<string> UsedFields { get; set; }

		#endregion
	}
}
