using System;
using System.Drawing;

using Lanlavik.IC.Core.Representation;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map;

namespace Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection
{
    /// <summary>
    /// Classe qui gère les aspects utilisés pour calculer la superposition des parcelles cadastrales
    /// </summary>
    public class Aspects
    {
        #region Properties
        /// <summary>
        /// Aspect si la parcelle n'a pas été corrigée
        /// </summary>
        public IC.Core.AspectRef Uncorrected { get; private set; }

        /// <summary>
        /// Aspect si la parcelle a été corrigée
        /// </summary>
        public IC.Core.AspectRef Corrected { get; private set; }

        /// <summary>
        /// Aspect si la parcelle n'est pas concernée par la superposition
        /// </summary>
        public IC.Core.AspectRef NotConcerned { get; private set; }

        /// <summary>
        /// Aspect si la parcelle est concernée par une superposition
        /// </summary>
        public IC.Core.AspectRef Overlap { get; private set; }

        /// <summary>
        /// Moteur de carte
        /// </summary>
        public PVMapEngine PVMapEngine { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Each aspect gets a fresh Guid, so two Aspects instances never share ids and can be
        /// registered and deleted independently.
        /// </summary>
        public Aspects()
        {
            // Définition des couleurs ----------------------------------------
            Color correctedColor = Color.FromArgb(84, 255, 84);
            // The colour set here is used for both the outline and the hatch of the uncorrected
            // aspect.
            Color unCorrectedColor = Color.FromArgb(255, 215, 0);
            // Définition de l'aspect corrigé ----------------------------------
            Corrected = new IC.Core.AspectRef(Guid.NewGuid());
            // Corrected and Uncorrected differ only in colour: a transparent fill with a hatched
            // pattern and an outline in the same colour, so the plot beneath stays visible.
            Corrected.Surface = new IC.Core.AspectSurfaceRef();
            Corrected.Surface.FillColor = Color.Transparent;
            Corrected.Surface.LineColor = correctedColor;
            Corrected.Surface.LineWidth = 2;
            Corrected.Surface.LineStyle = LineStyle.Solid;
            Corrected.Surface.PatternColor = correctedColor;
            Corrected.Surface.PatternIconId = "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OG_EPAIS.png";
            // Définition du l'aspect non corrigé ------------------------------
            Uncorrected = new IC.Core.AspectRef(Guid.NewGuid());
            Uncorrected.Surface = new IC.Core.AspectSurfaceRef();
            Uncorrected.Surface.FillColor = Color.Transparent;
            Uncorrected.Surface.LineColor = unCorrectedColor;
            Uncorrected.Surface.LineWidth = 2;
            Uncorrected.Surface.LineStyle = LineStyle.Solid;
            Uncorrected.Surface.PatternColor = unCorrectedColor;
            Uncorrected.Surface.PatternIconId = "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OG_EPAIS.png";
            // Définition de l'aspect neutre -----------------------------------
            NotConcerned = new IC.Core.AspectRef(Guid.NewGuid());
            NotConcerned.Surface = new IC.Core.AspectSurfaceRef();
            // This is the only aspect with an opaque fill, so plots outside the overlap are drawn
            // as plain white shapes with a black outline.
            NotConcerned.Surface.FillColor = Color.White;
            NotConcerned.Surface.LineColor = Color.Black;
            NotConcerned.Surface.LineWidth = 2;
            NotConcerned.Surface.LineStyle = LineStyle.Solid;
            // Définition de l'aspect superposé --------------------------------
            Overlap = new IC.Core.AspectRef(Guid.NewGuid());
            Overlap.Surface = new IC.Core.AspectSurfaceRef();
            // A transparent fill with a red outline and no pattern marks overlapping plots without
            // hiding what lies under them.
            Overlap.Surface.FillColor = Color.Transparent;
            Overlap.Surface.LineColor = Color.Red;
            Overlap.Surface.LineWidth = 2;
            Overlap.Surface.LineStyle = LineStyle.Solid;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Création des aspects dans le moteur de la carte
        /// </summary>
        public void Create()
        {
            // The four aspects are registered together, so Create must run after PVMapEngine is
            // set; with PVMapEngine null this call throws a NullReferenceException.
            PVMapEngine.AddToolAspect(new[] { Corrected, Uncorrected, NotConcerned, Overlap });
        }

        /// <summary>
        /// Suppression des aspects du moteur de la carte
        /// </summary>
        public void Delete()
        {
            // Only the ids are passed, so Delete removes exactly the aspects added by Create as
            // long as the properties were not replaced in between; it also needs PVMapEngine set.
            PVMapEngine.DeleteToolAspect(new[] { Corrected.Id, Uncorrected.Id, NotConcerned.Id, Overlap.Id });
        }
        #endregion
    }

    /// <summary>
    /// One overlapping plot, with MapObjectId linking it to its map object so that object can be
    /// edited.
    /// </summary>
    public class PlotOverlap
    {
        #region Properties
        /// <summary>
        /// Identifiant unique
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Parcelle cadastrale superposée
        /// </summary>
        public string PlotName { get; set; }

        /// <summary>
        /// Identifiant de l'objet carte de la parcelle (rapatrié pour éditer)
        /// </summary>
        public Guid MapObjectId { get; set; }
        #endregion
    }
}
