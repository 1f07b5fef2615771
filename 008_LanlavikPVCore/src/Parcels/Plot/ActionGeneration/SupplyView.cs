using Lanlavik.PV.Common.Action.Generation;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.ActionGeneration {
    /// <summary>Définition de la vue des données des intrants associés à une action.</summary>
    public class SupplyView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Action.Generation.Supply> {

        #region DECLARATION

        #region Field

        /// <summary>Description de la vue des données des intrants associés à une action.</summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView> SupplyViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView>();

        /// <summary>
        /// Description de la propriété : identifiant unique de l'intrant associé à l'action.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView, System.Guid> SupplyIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView, System.Guid>("SupplyId");

        /// <summary>
        /// Description de la propriété : quantité d'intrant applicable utilisé pour l'action.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView, decimal> QuantityProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView, decimal>("Quantity");

        /// <summary>
        /// Description de la propriété : l'unité de l'intrant utilisé pour l'action.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView, System.Guid> UnitIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Generation.Supply, SupplyView, System.Guid>("UnitId");
        #endregion

        #endregion

        #region USAGE
        #region Properties

        /// <summary>Identifiant unique de l'intrant associé à l'action.</summary>
        public Guid SupplyId {
            // This identifier is the key ActionSummaryView uses to merge repeated entries of the
            // same supply. It is also the key for looking up the supply's display name.
            get => GetValue(SupplyIdProperty);
            set => SetValue(SupplyIdProperty, value);
        }

        /// <summary>Quantité d'intrant applicable utilisé pour l'action.</summary>
        public decimal Quantity {
            // The quantity is expressed in the unit given by UnitId. It is the total applied over
            // the whole worked surface, not per unit of area; the per-area dose is derived in
            // ActionSummaryView.DosesLabel.
            get => GetValue(QuantityProperty);
            set => SetValue(QuantityProperty, value);
        }
        /// <summary>L'unité de l'intrant utilisé pour l'action.</summary>
        public Guid UnitId {
            // This unit supplies the Conversion factor and Symbol used when the dose is computed
            // and displayed.
            get => GetValue(UnitIdProperty);
            set => SetValue(UnitIdProperty, value);
        }
        #endregion

        #region Instruction

        #endregion

        #endregion
    }
}
