using System;
using System.CodeDom.Compiler;
using IC = Lanlavik.IC.Core;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
	/// <summary>
	/// Extension of a Plot entity. It stores the map ids of the plot.
	/// </summary>
	public class PlotIsletExtension
	{
		#region Attributes

		#region Id
		/// <summary>
		/// Id is the key of the extension record.
		/// </summary>
		[Key]
		public Guid Id { get; set; }
		#endregion

		#region PlotName
		/// <summary>
		/// Cadastral unique id of the plot
		/// </summary>
		public string PlotName { get; set; }
		#endregion

		#region MapObjectId
		/// <summary>
		/// Links the plot entity to its map object and its islet.
		/// </summary>
		public Guid MapObjectId { get; set; }
		#endregion

		#region IsletId
		public Guid IsletId { get; set; }
		#endregion

		#endregion
	}
}
