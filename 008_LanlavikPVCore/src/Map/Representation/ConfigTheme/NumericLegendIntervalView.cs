using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="NumericLegendInterval"/>.
    /// </summary>
    /// <remarks>
    /// Cette classe implémente les vues d'entités, détaillées dans la rubrique "Développement des vues d'entité" du guide d'utilisation de l'infrastructure.<br/>
    /// </remarks>
    public partial class NumericLegendIntervalView : EntityViewBase<NumericLegendInterval>
    {
        #region Aspect

        // Champs des droits (chargés par affectation)
        public Rights.RightType AspectRightType { get; set; }
        /// <summary>
        /// Only RightType.Edit makes the aspect editable. Any other right, including the default
        /// before rights are assigned, leaves it read-only.
        /// </summary>
        public bool IsAspectEditable { get { return AspectRightType == RightType.Edit; } }
        #endregion
    }
}
