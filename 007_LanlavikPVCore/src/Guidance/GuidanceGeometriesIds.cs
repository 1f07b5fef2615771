using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Holds identifier lists only, with no geometry. Every list starts as null until assigned, so
    /// a reader must check for null before iterating.
    /// </summary>
    public class GuidanceGeometriesIds
    {
        /// <summary>
        /// Collection d'identifiants des lignes terminal/bordure non travaillé
        /// </summary>
        public List<Guid> NotWorkedHeadLandLineIds { get; set; }

        /// <summary>
        /// Collection d'identifiants des lignes terminal/bordure travaillé
        /// </summary>
        public List<Guid> WorkedHeadLandLineIds { get; set; }

        /// <summary>
        /// Collection d'identifiants des polygones de passsage
        /// </summary>
        public List<Guid> TrackPolyIds { get; set; }
    }
}
