using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="LabelAspect"/>.
    /// </summary>
    /// <remarks>
    /// Cette classe implémente les vues d'entités, détaillées dans la rubrique "Développement des vues d'entité" du guide d'utilisation de l'infrastructure.<br/>
    /// </remarks>
    public partial class LabelAspectView : EntityViewBase<LabelAspect>
    {
        public static readonly ViewValueProperty<LabelAspectView, LabelSize> LabelSizeProperty = new ViewValueProperty<LabelAspectView, LabelSize>(nameof(LabelSize),
           ViewPropertyOptions.ViewOnly);

        /// <summary>
        /// Représentation du type <see cref="LabelSize"/> 
        /// </summary>
        public LabelSize LabelSize
        {
            // FontSize must hold a value here, since casting a null int? to LabelSize throws; the
            // enum value is the font size itself.
            get => (LabelSize)this.FontSize;
            // Writes the enum's underlying number straight into FontSize, so LabelSize members
            // must match valid font sizes.
            set => this.FontSize = (int)value;
        }
        static LabelAspectView()
        {
            // La mise à jour de la propriété "Opacity" implique pour l'entité la levée d'occurrences de validation associées
            // à la propriété "Opacity" uniquement.
            // La valeur est comprise entre 0 et 1 inclus
            OpacityProperty.Changing += (sender, e) =>
            {
                // Opens an edit only from Unchanged, so an edit already in progress is not
                // restarted.
                if (sender is LabelAspectView view && view.EditState == EditState.Unchanged)
                {
                    view.BeginEdit();
                }
                if (e.ProposedValue != null)
                {
                    // Scales to a percentage before the range check: 0.35 becomes 35, accepted;
                    // 1.2 becomes 120, a major violation.
                    ConsistencyRule.CheckNumberRange((decimal)e.ProposedValue * 100, 0, 100,
                        e.EntityView, nameof(LabelAspect.Opacity), e.BusinessResult, BusinessViolationLevel.Major);
                    if (e.BusinessResult.HasViolations())
                    {
                        // Cancelling keeps the rejected value out of the view, so Opacity never
                        // holds an out-of-range value.
                        e.CancelValue = true;
                    }
                }
            };
        }
    }
}
