using System;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
	// Inside the namespace, so that IC names Lanlavik.IC.Core and not the Lanlavik.IC namespace the enclosing Lanlavik holds.
	using IC = Lanlavik.IC.Core;

	/// <summary>
	/// Object represents a parcel (plot) of the islet.
	/// One islet may have several parcels ; 1 islet <-> n parcels
	/// </summary>
	public class Plot
	{
		/// <summary>
		/// The islet is fixed at construction and cannot be reassigned.
		/// </summary>
		public Plot(Islet islet)
		{
			this.Islet = islet;
		}

		/// <summary>
		/// A reference to the parent islet
		/// </summary>
		public Islet Islet { get; private set; }

		/// <summary>
		/// UniqueId of the plot
		/// </summary>
		public Guid Id { get; set; }
		
		/// <summary>
		/// Map object id of the parcel
		/// </summary>
		public Guid MapObjectId { get; set; }

		/// <summary>
		/// Flag raised when the plot is selected to be corrected
		/// </summary>
		public bool IsSelected { get; set; }
		
		/// <summary>
		/// Flag raised when the plot has been corrected
		/// </summary>
		public bool Updated { get; set; }
		
		/// <summary>
		/// Flag raised when the plot has been updated by noding process
		/// </summary>
		public bool UpdatedByNoding { get; set; }

		/// <summary>
		/// The geometry of the plot before correction
		/// </summary>
		public GeometryBase Original { get; set; }

		/// <summary>
		/// Label position before correction
		/// </summary>
		public IC.LabelPosition OriginalLabelPosition { get; set; }
		
		/// <summary>
		/// The noded geometry of the plot before correction
		/// </summary>
		public GeometryBase OriginalNoded { get; set; }
		
		/// <summary>
		/// The corrected geometry of the plot before adjusting.
		/// </summary>
		public GeometryBase Corrected { get; set; }

		/// <summary>
		/// The corrected and adjusted geometry of the plot (which have to be saved)
		/// </summary>
		public GeometryBase Proposed { get; set; }
		
		/// <summary>
		/// Outside id
		/// </summary>
		public Guid OutsideId { get; set; }
		
		/// <summary>
		/// The outside geometry of the plot corrected and adjusted
		/// </summary>
		public GeometryBase Outside { get; set; }

		/// <summary>
		/// Type of the overlapping
		/// </summary>
		public CorrectionStates State { get; set; }

		/// <summary>
		/// Flag raised when the parcel is outside the islet. 
		/// </summary>
		public bool IsOutsideIslet { get; set; }
		
		/// <summary>
		/// m2 of surface added to the corrected parcel
		/// </summary>
		public int AddedArea { get; set; }

		/// <summary>
		/// m2 of surface removed to the corrected parcel
		/// </summary>
		public int RemovedArea { get; set; }

		/// <summary>
		/// m2 of surface corrected (Noded + adjusted)
		/// </summary>
		public double CorrectedArea { get; set; }

		/// <summary>
		/// Optional object associated to the plot (custom user data)
		/// </summary>
		public object Tag {
			// Not read by the correction code; free for callers.
			get; set;
		}
	}
}
