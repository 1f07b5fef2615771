using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
	// Inside the namespace, so that IC names Lanlavik.IC.Core and not the Lanlavik.IC namespace the enclosing Lanlavik holds.
	using IC = Lanlavik.IC.Core;

	/// <summary>
	/// Object in charge of Correct or to Uncorrect parcels overlapping 
	/// with other plots and outside the islet.
	/// Parcels to overlap correct are inside the islet and can't intersect plots.
	/// </summary>
	public class PlotCorrecter
	{
		/// <summary>
		/// The tolerance default of 0.0001 is in map units and drives both snapping and near-vertex
		/// insertion.
		/// </summary>
		public PlotCorrecter()
		{
			_noder = new Noder();
			_vertSnap = new VerticesSnapper();
			_nearVertIns = new NearVerticesInserter();
			_adjuster = new GeometryAdjuster();
			_cpg = new SweepLineCpg();
			_cpg.OgcConformant = true;
			_cpg.WindingRule = Lanlavik.IC.Common.WindingRules.Positive;
			_outsideSheetId = Guid.NewGuid();
			Tolerance = 0.0001;
		}
		
		/// <summary>
		/// The map engine, required to manipulate geometries with users (adding aspects...)
		/// </summary>
		public IC.MapEngine MapEngine { get; set; }
		
		/// <summary>
		/// The Id of the sheet of the geometries to correct overlapping.
		/// </summary>
		public Guid SheetId { get; set; }

		/// <summary>
		/// The islets 
		/// </summary>
		public IList<Islet> Islets { get; set; }
		
		/// <summary>
		/// Aspect Id of the aspect applied to uncorrected plots
		/// </summary>
		public Guid AspectUncorrectedId { get; set; }
		
		/// <summary>
		/// Aspect Id of the aspect applied to corrected plots
		/// </summary>
		public Guid AspectCorrectedId { get; set; }
		
		/// <summary>
		/// Aspect Id of the aspect applied to outside
		/// </summary>
		public Guid AspectOutsideId { get; set; }

		/// <summary>
		/// The tolerance to perform overlap corrections (defines the need for correction)
		/// </summary>
		public double Tolerance { get; set; }

		/// <summary>
		/// Call when you need to initialize the plot corrector
		/// </summary>
		public void Start()
		{
			// The excluded sheet must exist before AddOutside loads outside geometries into it.
			CreateExcludedSheet();
			
			foreach (var islet in Islets)
			{
				// Init computes Outside and OutsideId, which AddOutside needs on the next lines.
				Init(islet);
				foreach (var plot in islet.Plots)
				{
					AddOutside(plot);
					UpdateGeometry(plot);
					UpdateGeometryAspect(plot);
				}
			}
		}

		/// <summary>
		/// Pass the plots to uncorrected
		/// </summary>
		public void Stop(bool revertImpossible, bool revertUncorrected, bool revertCorrected)
		{
			foreach (var islet in Islets)
			{
				foreach (var plot in islet.Plots)
				{
					bool revert = false;
					switch (plot.State)
					{
						case CorrectionStates.Impossible:
							if (revertImpossible)
								revert = true;
							break;
						case CorrectionStates.Uncorrected:
							if (revertUncorrected)
								revert = true;
							break;
						case CorrectionStates.Corrected:
							if (revertCorrected)
								revert = true;
							break;
					}

					if (revert)
					{
						// Reverting restores the un-noded original, not OriginalNoded, so noding
						// changes are dropped too.
						plot.Corrected = plot.Original.Clone();
						UpdateGeometry(plot);
					}
				}
			}
			// Deleting the sheet also removes every outside geometry loaded into it.
			DeleteExcludedSheet();
		}

		/// <summary>
		/// Compute corrections
		/// </summary>
		public void Update(IEnumerable<Islet> islets)
		{
			foreach (var islet in islets)
			{
				UpdateProposed(islet); // update (adjust) the plots
				UpdateAreas(islet);
			}
		}

		/// <summary>
		/// Pre-adjust the plots.
		/// It ensures that if a plot is made of several parcels such as D12 A1P1 and D12 A1P2
		/// and when D12 A1P1 will be corrected, D12 A1P2 will identically change in the same way
		/// to stay on the same border than D12 A1P1
		/// </summary>
		private void UpdateProposed(Islet islet)
		{
			// When every plot is already corrected there is nothing to adjust, so Proposed is a
			// plain copy.
			if (islet.Plots.All(plot => plot.State == Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection.CorrectionStates.Corrected))
			{
				foreach (var plot in islet.Plots)
					plot.Proposed = plot.Corrected.Clone();
				return;
			}
			
			// Adjust the geometries, for example making something like :
			//							+-------------------+ islet.Noded
			//								B		   --C--
			//							+---+---+              correction areas A,B,C
			//						    |   |   |
			//							|   |   | 
			//							| A |   | plot.Original
			//							|   |   |
			//							+---+---+
			// 
			// 1_ Remove overlapping plot area outside side of the islet :
			// In this example, A. Transform A in edge of islet
			//							+-------------------+ islet.Noded
			//								B		   --C--
			//							+---+---+
			//							|   |   | plot.Corrected
			//							|   |   |
			//							+---+---+
			//
			// 2_ Fullfill the islet "hole", with the given order (here B then C)
			//							+-------------------+ islet.Noded
			//							|       |       | plot.Corrected
			//							+-------+-------+
			_adjuster.Container = islet.Noded;
			// Items are added in plot order; results are read back by the same index, so the two
			// lists must stay aligned.
			_adjuster.Items.Clear();
			foreach (var plot in islet.Plots)
				_adjuster.Items.Add(new GeometryAdjuster.Item(plot.Corrected, plot.IsSelected));
			_adjuster.Prepare();
			_adjuster.Execute();
			for (int i = 0; i < islet.Plots.Count; i++)
				islet.Plots[i].Proposed = _adjuster.Items[i].Result;
		}
		
		/// <summary>
		/// RemovedArea and AddedArea are truncated to whole m2 by the int cast. Added = new area
		/// minus what remains of the original once the outside is cut away, e.g. original 1000,
		/// outside 120, proposed 950 gives removed 120 and added 70.
		/// </summary>
		private static void UpdateAreas(Islet islet)
		{
			foreach (var plot in islet.Plots)
			{
				if (plot.Updated)
				{
					// If plot has been updated it is necessary to recalculate Corrected / Removed / Added
					// surfaces. Because the adjusting process will move points of the plot according to the
					// other plots, and the ones we want to correct are not the same ones.
					if (plot.IsSelected)
					{
						plot.CorrectedArea = plot.Proposed.Area();
						plot.RemovedArea = (int)plot.Outside.Area();
						// Proposed is used rather than Corrected because the adjuster may have
						// moved shared borders after the correction.
						plot.AddedArea = (int)(plot.Proposed.Area() - (plot.Original.Area() - plot.Outside.Area()));
					}
					else
					{
						plot.CorrectedArea = plot.Corrected.Area();
						plot.RemovedArea = (int)plot.Outside.Area();
						plot.AddedArea = (int)(plot.Corrected.Area() - (plot.Original.Area() - plot.Outside.Area()));
					}
				}
				else if (plot.IsSelected && (plot.State != CorrectionStates.Impossible)) // ! Updated && IsSelected
				{
					// If plot is selected to be corrected, but the correction has not yet be processed.
					// It is necessary to recalculate Corrected / Removed / Added
					// surfaces. Because the adjusting process will move points of the plot according to the
					// other plots, and the ones we want to correct are not the same ones.
					plot.CorrectedArea = plot.Proposed.Area();
					plot.RemovedArea = (int)plot.Outside.Area();
					plot.AddedArea = (int) (plot.Proposed.Area() - (plot.Original.Area() - plot.Outside.Area()));
				}
				else
				{
					// Uncorrected or impossible plots report their noded area and no change.
					plot.CorrectedArea = plot.OriginalNoded.Area();
					plot.RemovedArea = 0;
					plot.AddedArea = 0;
				}
			}
		}

		/// <summary>
		/// Update status according to the added / removed parcels areas, type and the proposed correctio
		/// </summary>
		/// <param name="islet"></param>
		private void UpdateStates(Islet islet)
		{
			_adjuster.Container = islet.Noded;
			_adjuster.Items.Clear();
			foreach (var plot in islet.Plots)
				_adjuster.Items.Add(new GeometryAdjuster.Item(plot.Corrected, true));
			_adjuster.Prepare();
			_adjuster.Execute();
			
			for (int i = 0; i < islet.Plots.Count; i++)
			{
				UpdateState(islet.Plots[i], _adjuster.Items[i]);
			}
		}
		
		/// <summary>
		/// Update the status of a single plot according to the surface added / removed, type and the correction.
		/// </summary>
		private static void UpdateState(Lanlavik.PV.Core.Parcels.Plot.IsletExtension.Plot plot, GeometryAdjuster.Item item)
		{
			// Checks run in order: a multipolygon original wins over every other condition.
			if (plot.OriginalNoded is MultiPolygon)	// Original multipolygon, we won't do the noding, impossible to process
			{
				plot.IsOutsideIslet = false;
				plot.State = CorrectionStates.Impossible;
			}

			else if (item.Result is MultiPolygon)	// Correction result is a multipolygon, that means the the corrected
													// geometry is cut in separated pieces. So no correction.
			{
				plot.State = CorrectionStates.Impossible;
				// An empty multipolygon result means nothing of the plot lies inside the islet.
				plot.IsOutsideIslet = !item.Result.AsCollectionables().Any();
			}

			else if (item.HasAbsorbed || (!plot.Updated && plot.Outside.AsCollectionables().Any()))
			{
				// Any indicates that something changed
				// HasAbsorbed indicates that the geometry will have changed
				plot.IsOutsideIslet = false;
				plot.State = CorrectionStates.Uncorrected;
			}
			else
			{
				plot.IsOutsideIslet = false;
				plot.State = CorrectionStates.Corrected;
			}
		}
		
		/// <summary>
		/// Use noded geometries, update state
		/// </summary>
		public void Correct()
		{
			foreach (var islet in Islets)
			{
				if (islet.HaveSelectedPlots())
				{
					// If at least one of the plots can be changed
					if (islet.Plots.Any(CanCorrect))
					{
						// Perform corrections on the plots (at this stage Proposed is corrected and noded)
						foreach (var plot in islet.Plots)
						{
							// Only selected plots that are neither impossible nor already
							// corrected take their Proposed geometry.
							if (plot.IsSelected && CanCorrect(plot))
							{
								plot.Corrected = plot.Proposed.Clone();
								plot.Updated = true;
							}
						}

						// States are recomputed from the new Corrected geometries before the
						// aspects are refreshed.
						UpdateStates(islet);
						foreach (var plot in islet.Plots)
						{
							if (plot.IsSelected) // this if has been added cause plot.Corrected was not found by ui events
												// It used to work the first time parcels have been Uncorrected also...
								UpdateGeometry(plot);

							UpdateGeometryAspect(plot);
						}
					}
				}
			}
		}
		
		private static bool CanCorrect(Lanlavik.PV.Core.Parcels.Plot.IsletExtension.Plot plot)
		{
			if (plot.State == CorrectionStates.Impossible)
				return false;
			if (plot.State == CorrectionStates.Corrected)
				return false;
			return true;
		}

		/// <summary>
		/// Recover original geometry
		/// </summary>
		public void Uncorrect()
		{
			foreach (var islet in Islets)
			{
				if (islet.HaveSelectedPlots())
				{
					if (islet.Plots.Any(CanUncorrect))
					{
						foreach (var plot in islet.Plots)
						{
							if (plot.IsSelected && CanUncorrect(plot))
							{
								// Uncorrect returns to the noded geometry, not the raw original,
								// so the noding is kept.
								plot.Corrected = plot.OriginalNoded.Clone();
								plot.CorrectedArea = plot.Corrected.Area();
								plot.RemovedArea = 0;
								plot.AddedArea = 0;
								plot.Updated = false;
							}
						}

						UpdateStates(islet);
						foreach (var plot in islet.Plots)
						{
							if (plot.IsSelected)
								UpdateGeometry(plot);
							UpdateGeometryAspect(plot);
						}
					}
				}
			}
		}
		
		private static bool CanUncorrect(Lanlavik.PV.Core.Parcels.Plot.IsletExtension.Plot plot)
		{
			if (plot.State == CorrectionStates.Impossible)
				return false;
			if (plot.Updated == false)
				return false;
			return true;
		}

		private void Init(Islet islet)
		{
			// Node item, to be ready for correction
			Node(islet);
			
			foreach (var plot in islet.Plots)
			{
				// Corrected starts from the noded shape; correction is applied later by Correct.
				plot.Corrected = plot.OriginalNoded.Clone();
				plot.Updated = false;
				// Does noding removed spikes ?
				plot.UpdatedByNoding = !GeometryEquals.Strict(plot.Original, plot.OriginalNoded);
			}

			// Compute the initial state (in the case of islets outside the plot)
			_adjuster.Container = islet.Noded;
			_adjuster.Items.Clear();
			foreach (var plot in islet.Plots)
				_adjuster.Items.Add(new GeometryAdjuster.Item(plot.OriginalNoded, true));
			
			_adjuster.Prepare();
			_adjuster.Execute();
			for (int i = 0; i < islet.Plots.Count; i++)
			{
				// Plot.OutsideId is a precomputed alloc for farther usage, because the outside will
				// be a new geometry object in the map
				var plot = islet.Plots[i];
				var item = _adjuster.Items[i];
				// A new id on each Init means any earlier outside object is not reused.
				plot.OutsideId = Guid.NewGuid();
				plot.Outside = _adjuster.ExtractOutside(i);
				UpdateState(plot, item);
			}
			UpdateAreas(islet);
		}

		/// <summary>
		/// Optimize geometries : 
		///  - remove spikes
		///  - add vertices where plots are crossing side of the island
		/// </summary>
		private void Node(Islet islet)
		{
			// The islet is cloned so noding never alters islet.Geometry.
			islet.Noded = islet.Geometry.Clone();	// The noded geometries of the islet are equal
													// from the origin, plots have been noded compared
													// to islets, that's all.

			var items = new List<GeometryBase>();	// Ready to be noded
			// The islet must be first in the list so the noder treats it with the plots as one
			// set.
			items.Add(islet.Noded);					// First item = geometry of the islet
			foreach (var i in islet.Plots)			// All next items = geometry of the plots
			{
				i.OriginalNoded = i.Original.Clone();
				items.Add(i.OriginalNoded);
			}
							
			// Snap vertices
			Snap(islet.Noded, islet.Plots.Select(item => item.OriginalNoded));

			_noder.Geometries = items;
			_noder.Execute();
			var remover = new SpikesRemover();	// Remove spikes
			// Spikes are removed after noding because inserting nodes can create them.
			islet.Noded.Accept(remover);
			foreach (var val in islet.Plots)
				val.OriginalNoded.Accept(remover);

			// Ensure winreinding rule
			foreach (var val in islet.Plots)
				val.OriginalNoded = Validate(val.OriginalNoded);
		}

		/// <summary>
		/// Snapping is necessary to remove non planned spikes or overlapping
		/// </summary>
		private void Snap(GeometryBase islet, IEnumerable<GeometryBase> plots)
		{
			// Reset
			_vertSnap.Reset();
			// Zero tolerance first fixes the islet's vertices as the reference so plots snap to it
			// and not the reverse.
			_vertSnap.Tolerance = 0.0;

			// Freeze islet : it is the reference
			_vertSnap.Execute(islet);

			// Start snap
			_vertSnap.Tolerance = Tolerance;
			foreach (var plot in plots)
				_vertSnap.Execute(plot);

			// Near vertices ins
			_nearVertIns.Tolerance = Tolerance;

			// Insert islet to their near plots
			_nearVertIns.Reset();
			_nearVertIns.AddPoints(plots);
			_nearVertIns.Prepare();
			_nearVertIns.InsertOn(islet);

			// Insert plots to their near islets and near plots 
			_nearVertIns.Reset();
			_nearVertIns.AddPoints(islet);
			_nearVertIns.AddPoints(plots);
			_nearVertIns.Prepare();
			// Islet vertices are added as well as plot vertices so plots get nodes both on the
			// islet border and on their neighbours.
			_nearVertIns.InsertOn(plots);

			// Start snap again, some newly inserted points could be snapped
			_vertSnap.Reset();
			_vertSnap.Tolerance = 0.0;
			_vertSnap.Execute(islet);

			_vertSnap.Tolerance = Tolerance;
			foreach (var plot in plots)
				_vertSnap.Execute(plot);
		}
		
		/// <summary>
		/// _cpg to apply winding rule
		/// </summary>
		private GeometryBase Validate(GeometryBase geo)
		{
			_cpg.Geometries = geo.Yield().ToList();
			_cpg.WindingRule = Lanlavik.IC.Common.WindingRules.Positive;
			_cpg.Prepare();
			// Keeps every part the winding rule produces; the result can be a multipolygon, which
			// UpdateState marks impossible.
			return _cpg.Extract(index => true);
		}
		
		/// <summary>
		/// Creates an additional sheet to hold the excluded parcels
		/// </summary>
		private void CreateExcludedSheet()
		{
			if (MapEngine == null)
				return;

			var tool = MapEngine.ToolManager.Sheet;
			tool.Add(_outsideSheetId);
			// The excluded sheet sits just above the plot sheet and shares its aspect.
			tool.MoveSheet(_outsideSheetId, tool.GetSheetIndex(SheetId) + 1);
			tool.SetAspect(_outsideSheetId, tool.GetAspect(SheetId));
		}

		/// <summary>
		/// Removes the additional sheet
		/// </summary>
		private void DeleteExcludedSheet()
		{
			if (MapEngine == null)
				return;
			
			MapEngine.ToolManager.Sheet.Delete(_outsideSheetId);
		}

		/// <summary>
		/// Adds the outside for a given plot
		/// </summary>
		private void AddOutside(Plot plot)
		{
			if (MapEngine == null)
				return;

			var geo = new IC.GeoObject(plot.OutsideId, plot.Outside);
			geo.IdAspect = AspectOutsideId;
			MapEngine.ToolManager.IO.LoadGeometry(_outsideSheetId, geo);
		}
		
		private void UpdateGeometry(Plot plot)
		{
			if (MapEngine == null)
				return;

			// Plots with no map object are computed but never drawn.
			if (plot.MapObjectId == Guid.Empty)
				return;
			
			var tool = MapEngine.ToolManager.IO;
			var oref = tool.GetGeometryRef(SheetId, plot.MapObjectId);
			var ref2 = new IC.GeoObject(plot.MapObjectId, plot.Corrected);
			
			// Copy aspect and other properties
			ref2.IdAspect = oref.IdAspect;
			ref2.IdLabelStyle = oref.IdLabelStyle;
			// The label is cloned so the new object does not share it with the one about to be
			// unloaded.
			ref2.Label = (Label)oref.Label.Clone();
			ref2.LabelVisible = oref.LabelVisible;

			// Selection is read before unloading because the unload drops the object from it.
			var wasSelected = MapEngine.Content.Selection.Contains(plot.MapObjectId);

			// Update
			tool.UnloadGeometries(SheetId, YieldExtensions.Yield(plot.MapObjectId));
			tool.LoadGeometry(SheetId, ref2);

			if (wasSelected)
				MapEngine.Content.Selection.Update(MapEngine.Content.Map.Sheets.Get(SheetId).Get(plot.MapObjectId).Yield(), Enumerable.Empty<Lanlavik.IC.Core.GeometryRef>());

			// Restore label position that have been replaced when creating the new one
			if (!plot.Updated)
				MapEngine.Content.Map.Sheets.Get(SheetId).Get(plot.MapObjectId).LabelPosition = plot.OriginalLabelPosition;

			// Show / hide related outside border
			tool.SetVisible(_outsideSheetId, plot.OutsideId, plot.Updated);
		}
		
		/// <summary>
		/// Only apply aspect and label
		/// </summary>
		/// <param name="plot"></param>
		private void UpdateGeometryAspect(Plot plot)
		{
			if (MapEngine == null)
				return;
			
			if (plot.MapObjectId == Guid.Empty)
				return;
			
			var tool = MapEngine.ToolManager.Aspect;
			Guid aspectId;
			switch (plot.State)
			{
				case CorrectionStates.Impossible:
					aspectId = AspectUncorrectedId;
					break;
				case CorrectionStates.Uncorrected:
					aspectId = AspectUncorrectedId;
					break;
				case CorrectionStates.Corrected:
					aspectId = AspectCorrectedId;
					break;
				default:
					// Any state added to CorrectionStates must get an aspect here, or this throws.
					throw new NotImplementedException();
			}
			tool.Affect(SheetId, plot.MapObjectId, aspectId);
		}

		private readonly Noder _noder;
		private readonly VerticesSnapper _vertSnap;
		private readonly NearVerticesInserter _nearVertIns;
		private Guid _outsideSheetId;
		private readonly SweepLineCpg _cpg;
		private readonly GeometryAdjuster _adjuster;
	}
}
