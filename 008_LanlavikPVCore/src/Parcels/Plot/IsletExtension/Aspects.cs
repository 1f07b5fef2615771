using System;
using IC = Lanlavik.IC.Core;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Representation;
using System.Drawing;
using Lanlavik.PV.Core.Map;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
	/// <summary>
	/// Groups the overlap-correction aspects with an extra aspect for the outside borders, so the
	/// islet tool can create and delete them together.
	/// </summary>
	public class Aspects
	{
		// Aspects
		public IC.AspectRef Uncorrected {
			get { return _overlapAspects.Uncorrected; }
		}
		public IC.AspectRef Corrected {
			get { return _overlapAspects.Corrected; }
		}
		public IC.AspectRef NotConcerned {
			get { return _overlapAspects.NotConcerned; }
		}
		public IC.AspectRef Outside {
			get;
			private set;
		}
		
		// Other items
		public PVMapEngine PVMapEngine {
			get { return _overlapAspects.PVMapEngine; }
			set { _overlapAspects.PVMapEngine = value; }
		}

		public Aspects()
		{
			_overlapAspects = new OverlapCorrection.Aspects();

			// The outside border uses one colour for both line and hatch pattern; the fill stays
			// transparent so the plot underneath remains visible.
			var outsideColor = Color.FromArgb(-9436961);
			Outside = new IC.AspectRef(Guid.NewGuid());
			Outside.Surface = new AspectSurfaceRef();
			Outside.Surface.FillColor = Color.Transparent;
			Outside.Surface.LineColor = outsideColor;
			Outside.Surface.LineWidth = 2;
			Outside.Surface.LineStyle = Lanlavik.IC.Core.Representation.LineStyle.COLUMN_RESERV;
			Outside.Surface.PatternColor = outsideColor;
			Outside.Surface.PatternIconId = "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OG_EPAIS.png";
		}

		private OverlapCorrection.Aspects _overlapAspects;
		
		/// <summary>
		/// PVMapEngine must be set before calling; the outside aspect is registered after the
		/// overlap aspects.
		/// </summary>
		public void Create()
		{
			_overlapAspects.Create();
			PVMapEngine.AddToolAspect(new Lanlavik.IC.Core.AspectRef[] { Outside });
		}

		/// <summary>
		/// Deletes in the reverse order of Create: the outside aspect first, then the overlap
		/// aspects.
		/// </summary>
		public void Delete()
		{
			PVMapEngine.DeleteToolAspect(new Guid[] { Outside.Id });
			_overlapAspects.Delete();
		}
	}
}
