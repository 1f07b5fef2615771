using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="LabelVariable"/>.
    /// </summary>
    /// <remarks>
    /// Cette classe implémente les vues d'entités, détaillées dans la rubrique "Développement des vues d'entité" du guide d'utilisation de l'infrastructure.<br/>
    /// </remarks>
    public partial class LabelVariableView : EntityViewBase<LabelVariable>
    {
    }
}
