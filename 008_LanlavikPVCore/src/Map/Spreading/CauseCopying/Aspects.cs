/*
 * Builds one map display style for extended retrieval zones: transparent fill, a red dash-and-dot
 * outline two units wide, and a red pattern drawn with a named icon. Create registers that style
 * with the engine and Delete removes it by its Id, so PVMapEngine must be assigned before either
 * call.
 */
using System;
using System.Drawing;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Representation;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Loading;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    public class Aspects
    {
        /// <summary>
        /// Aspect de la zone d'extension.
        /// </summary>
        public AspectRef ExtendedRetrievalZoneAspect { get; private set; }

        // Référence du moteur de calcul.
        public PVMapEngine PVMapEngine { get; set; }

        public Aspects()
        {
            // Each instance is built with a new Guid, so separate instances never share this
            // starting value.
            ExtendedRetrievalZoneAspect = new AspectRef(Guid.NewGuid());
            ExtendedRetrievalZoneAspect.Surface = new AspectSurfaceRef();
            ExtendedRetrievalZoneAspect.Surface.FillColor = Color.Transparent;
            ExtendedRetrievalZoneAspect.Surface.LineColor = Color.Red;
            ExtendedRetrievalZoneAspect.Surface.LineWidth = 2;
            ExtendedRetrievalZoneAspect.Surface.LineStyle = LineStyle.DashAndDot;
            ExtendedRetrievalZoneAspect.Surface.PatternColor = Color.Red;
            ExtendedRetrievalZoneAspect.Surface.PatternIconId = "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OG.png";
        }

        public void Create()
        {
            // Create and Delete both use this same aspect object, which lets Delete find what
            // Create added.
            PVMapEngine.AddToolAspect(new[] { ExtendedRetrievalZoneAspect }.ToList());
        }

        public void Delete()
        {
            PVMapEngine.DeleteToolAspect(ExtendedRetrievalZoneAspect.Id.Yield());
        }
    }
}
