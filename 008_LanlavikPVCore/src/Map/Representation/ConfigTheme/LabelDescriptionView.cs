using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="LabelDescription"/>.
    /// </summary>
    /// <remarks>
    /// Cette classe implémente les vues d'entités, détaillées dans la rubrique "Développement des vues d'entité" du guide d'utilisation de l'infrastructure.<br/>
    /// </remarks>
    public partial class LabelDescriptionView : EntityViewBase<LabelDescription>
    {
        /// <summary>
        /// Identifie le nombre de mises à jour de la vue du label en cours
        /// </summary>
        public static readonly ViewValueProperty<LabelDescriptionView, int> UpdateCountProperty = new ViewValueProperty<LabelDescriptionView, int>(nameof(UpdateCount), ViewPropertyOptions.ViewOnly);

        /// <summary>
        /// Lives on the view only, not the LabelDescription entity, so the count is never saved
        /// with the label.
        /// </summary>
        public int UpdateCount
        {
            // Starts at the default of 0 until a value is set.
            get { return this.GetValue(UpdateCountProperty); }
            set { this.SetValue(UpdateCountProperty, value); }
        }
    }
}
