/*
 * Wraps a ToolMove so the map can be edited by moving features. Start creates and configures the
 * tool, registers it with the host's tool manager, subscribes to its changes and puts the map in
 * move mode. Stop undoes those steps and clears Tool. While the tool is active, its center is
 * mirrored into CenterRounded, rounded to two decimals, both when the tool moves and when
 * MoveCenter is called.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map
{
	public class MoveTool : ToolBase
	{
		public ToolMove Tool { get; private set; }

		private readonly IMapModule _hostModule;

		private Point2d _centerRounded;

		public MoveTool(IMapModule hostModule)
		{
			this._hostModule = hostModule;
		}

		public bool IsActive => Tool != null;

		public override void Start()
		{
			Tool = new ToolMove(this._hostModule.ToolManager);
			Tool.SrsId = this._hostModule.ToolManager.General.DefaultMapSrs;
			// With no keys bound, cancelling and validating go through this class's methods rather
			// than key presses on the tool.
			Tool.CancelKey = Keys.None;
			Tool.CancelAllKey = Keys.None;
			Tool.ValidateKey = Keys.None;
			Tool.AttractOnPoints = true;
			Tool.AttractOnSegments = true;
			Tool.ShowVertices = true;
			this._hostModule.ToolManager.Add(Tool);
			Tool.PropertyChanged += Tool_PropertyChanged;
			Tool.Active = true;
			OnPropertyChanged("Tool");
			// Runs after the subscription, so the first rounded center matches the tool's starting
			// center.
			CenterRounded = Round(Tool.Center);
			this._hostModule.MainModule.MapMode = MapMode.Move;
		}

		public override void Stop()
		{
			this._hostModule.MainModule.MapMode = MapMode.Normal;
			Tool.PropertyChanged -= Tool_PropertyChanged;
			Tool.Active = false;
			this._hostModule.ToolManager.Remove(Tool);
			Tool.Dispose();
			Tool = null;
			OnPropertyChanged("Tool");
		}

		public Point2d CenterRounded
		{
			get
			{
				return _centerRounded;
			}
			private set
			{
				// Change notification fires only when the rounded value actually differs.
				if (_centerRounded != value)
				{
					_centerRounded = value;
					OnPropertyChanged("CenterRounded");
				}
			}
		}

		public void MoveCenter(Point2d pos)
		{
			pos = Round(pos);
			Tool.Center = pos;
			CenterRounded = pos;
			// The position is projected to EPSG:3857 and the view pans to it when it falls outside
			// the viewport, keeping the moved center visible.
			using (IC.Projections.TransformationCache transformationCache = new IC.Projections.TransformationCache())
			{
				Point2d position = transformationCache.Get(Tool.SrsId, "EPSG:3857").Forward(pos);
				if (!this._hostModule.ToolManager.General.FrustumViewport.IsInside(position))
				{
					this._hostModule.ToolManager.Pan.Position = position;
				}
			}
		}

		private static Point2d Round(Point2d pt)
		{
			return new Point2d(Lanlavik.Math.Round(Lanlavik.Math.RoundKind.FIRST, pt.X, 2), Lanlavik.Math.Round(Lanlavik.Math.RoundKind.FIRST, pt.Y, 2));
		}

		private void Tool_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Center")
			{
				CenterRounded = Round(Tool.Center);
			}
		}

		/// <summary>
		/// Cancelling is offered only while the tool exists and reports a move.
		/// </summary>
		public override bool CanCancel()
		{
			if (IsActive)
			{
				return Tool.IsMoved;
			}
			return false;
		}

		public override void Cancel()
		{
			Tool.Cancel();
		}

		public override bool CanValidate()
		{
			if (IsActive)
			{
				return Tool.IsMoved;
			}
			return false;
		}

		public List<Tuple<string, Matrix2Dd>> LastTransformations { get; private set; }

		public void Validate()
		{
			// Captured before Tool.Validate commits the move, so callers can read the
			// transformations it applied.
			LastTransformations = Tool.GetCurrent();
			Tool.Validate();
		}

		public override void CancelAll()
		{
			Tool.CancelAll();
		}
	}
}
