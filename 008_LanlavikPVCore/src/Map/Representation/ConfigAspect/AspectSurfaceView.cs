/*
 * Adds rule checks and editing behavior to the generated AspectSurfaceView. The static constructor
 * hooks instance validation into AspectRule, so every validation of the edited surface runs its
 * checks. Each view also listens for brush-pattern id changes so that a transparent pattern color
 * turns black. Two flags, recomputed when LineWidth changes, bound line-width edits.
 */
namespace Lanlavik.PV.Core.Map.Representation.ConfigAspect
{
    using System;
    using System.Windows.Controls;
    using Lanlavik.Data;
    using Lanlavik.IC.Core.UI;
    using Lanlavik.IC.Core.Representation;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Localization;
    using Lanlavik.PV.Core.UI;
    using Lanlavik.PV.Engine;

    /// <summary>
    /// Visual representation of a <see cref="AspectSurface"/>.
    /// </summary>
    public partial class AspectSurfaceView
    {
        static AspectSurfaceView()
        {
            AspectSurfaceViewInstance.Validating += AspectSurfaceViewInstance_Validating;
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public AspectSurfaceView()
        {
            BrushPatternView.IdProperty.Changed += this.IdProperty_Changed;
        }

        private void IdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<BrushPattern, BrushPatternView, Guid> e)
        {
            if (this.PatternColor == System.Drawing.Color.Transparent)
            {
                this.PatternColor = System.Drawing.Color.Black;
            }
        }

        private static void AspectSurfaceViewInstance_Validating(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<AspectSurface, AspectSurfaceView> e)
        {
            BusinessResult result = new BusinessResult();
            // The rule checks the entity being edited, not the stored one, collecting violations
            // into a fresh result.
            new AspectRule().CheckAspectSurface(e.EntityView.UpdatingEntity, result);
            e.BusinessResult.Merge(result);
            // Validation counts as handled only when violations were found; the merged messages
            // stay either way.
            e.Handled = result.HasViolations();
        }

        /// <summary>
        /// Gets a value indicating whether the line can be increase.
        /// </summary>
        [DependOn(nameof(LineWidth))]
        public bool LineWidthCanBeIncrease
        {
            get 
            {
                // True up to MaxSurfaceLineWidth minus one; a width equal to the maximum gives
                // false, and a null width gives true.
                return !(LineWidth > AspectRule.MaxSurfaceLineWidth - 1);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the line can be decrease.
        /// </summary>
        [DependOn(nameof(LineWidth))]
        public bool LineWidthCanBeDecrease
        {
            get
            {
                // True for any width of zero or more, and for null, since the lifted comparison is
                // then false.
                return !(LineWidth < 1);
            }
        }
    }
}
