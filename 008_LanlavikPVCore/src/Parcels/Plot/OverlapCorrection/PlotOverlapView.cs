using System;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection
{
	/// <summary>
	/// One overlapping plot in the correction list, with its original, proposed and corrected
	/// outlines and its correction state.
	/// </summary>
	public class PlotOverlapView : EntityViewBase<PlotOverlap>, IOverlapCorrectable
	{
		#region State

		/// <summary>
		/// A new view starts as Corrected until the correcter sets its state.
		/// </summary>
		public static readonly ViewBase<PlotOverlap>.ViewValueProperty<PlotOverlapView, CorrectionStates> StateProperty =
			new ViewBase<PlotOverlap>.ViewValueProperty<PlotOverlapView, CorrectionStates>(nameof(State), CorrectionStates.Corrected);

		#endregion State

		#region CorrectedArea

		public static readonly ViewBase<PlotOverlap>.ViewValueProperty<PlotOverlapView, double> CorrectedAreaProperty =
			new ViewBase<PlotOverlap>.ViewValueProperty<PlotOverlapView, double>(nameof(CorrectedArea));

		#endregion CorrectedArea

		public Guid Id => Entity.Id;

		public Guid MapObjectId => Entity.MapObjectId;

		[DependOn("State")]
		public string WarningIconResourceId
		{
			get
			{
				// Any state not listed throws, so each new CorrectionStates value needs an icon
				// here.
				return State switch
				{
					CorrectionStates.Impossible => "IconeErreur",
					CorrectionStates.Uncorrected => "IconeAlerte2",
					CorrectionStates.Corrected => "IconeAlerte1",
					_ => throw new NotSupportedException(),
				};
			}
		}

		public PlotView Plot { get; set; }

		public GeometryBase Original { get; set; }

		public LabelPosition OriginalLabelPosition { get; set; }

		public GeometryBase Corrected { get; set; }

		public GeometryBase Proposed { get; set; }

		public bool Updated { get; set; }

		public CorrectionStates State
		{
			get { return GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		/// <summary>
		/// Original must be set before this is read, or the call fails.
		/// </summary>
		public double OriginalArea => Original.Area();

		public double CorrectedArea
		{
			get { return GetValue(CorrectedAreaProperty); }
			set { SetValue(CorrectedAreaProperty, value); }
		}

		/// <summary>
		/// The cast truncates toward zero, so -12.7 becomes -12 and 3.9 becomes 3.
		/// </summary>
		[DependOn(nameof(CorrectedArea))]
		public int AreaDifference => (int)(CorrectedArea - OriginalArea);

		public static string InformationResourceId => "IconeInformation";
	}
}
