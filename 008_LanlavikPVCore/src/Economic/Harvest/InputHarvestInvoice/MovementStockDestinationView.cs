using System;

using Lanlavik.PV.Common.Contracts;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    /// <summary>
    /// Classe des vues de <see cref="MovementStockDestination"/>.
    /// </summary>
    public class MovementStockDestinationView : EntityViewBase<MovementStockDestination>
    {
        /// <summary>
        /// <see cref="MovementStockDestination"/> du <see cref="MovementStockDestinationView"/>.
        /// </summary>
        public static readonly EntityInstanceProperty<MovementStockDestination, MovementStockDestinationView> MovementStockDestinationViewInstance = new EntityInstanceProperty<MovementStockDestination, MovementStockDestinationView>();

        /// <summary>
        /// Le <see cref="EntityValueProperty{TEntity,TView,TValue}" /> de <see cref="MovementStockDestination.SupplyId" />
        /// </summary>

        public static readonly EntityValueProperty<MovementStockDestination, MovementStockDestinationView, Guid?> SupplyIdProperty =
            new EntityValueProperty<MovementStockDestination, MovementStockDestinationView, Guid?>("SupplyId");

        /// <summary>
        /// Le <see cref="EntityValueProperty{TEntity,TView,TValue}" /> de <see cref="MovementStockDestination.FarmId" />
        /// </summary>
        public static readonly EntityValueProperty<MovementStockDestination, MovementStockDestinationView, Guid> FarmIdProperty =
            new EntityValueProperty<MovementStockDestination, MovementStockDestinationView, Guid>("FarmId");

        /// <summary>
        /// Le <see cref="EntityValueProperty{TEntity,TView,TValue}" /> de <see cref="MovementStockDestination.UnitId" />
        /// </summary>
        public static readonly EntityValueProperty<MovementStockDestination, MovementStockDestinationView, Guid?> UnitIdProperty =
             new EntityValueProperty<MovementStockDestination, MovementStockDestinationView, Guid?>("UnitId");

        /// <summary>
        /// Le <see cref="EntityValueProperty{TEntity,TView,TValue}" /> de <see cref="MovementStockDestination.Quantity" />
        /// </summary>
        public static readonly EntityValueProperty<MovementStockDestination, MovementStockDestinationView, decimal> QuantityProperty =
             new EntityValueProperty<MovementStockDestination, MovementStockDestinationView, decimal>("Quantity");

        /// <summary>
        /// Retourne la vue contenant cette entité
        /// </summary>
        public MovementStockView Parent
        {
            // Returns null when the parent view is not a MovementStockView, so callers must check
            // for null before use.
            get { return ParentView as MovementStockView; }
        }

        /// <summary>
        /// Identifiant unique de l'approvisionnement
        /// </summary>
        public Guid? SupplyId
        {
            // Reads and writes go through SupplyIdProperty, the descriptor bound to the entity's
            // "SupplyId" member, so the name string must match that member.
            get { return GetValue(SupplyIdProperty); }
            set { SetValue(SupplyIdProperty, value); }
        }
       
        /// <summary>
        /// Identifiant unique de la ferme
        /// </summary>
        public Guid FarmId
        {
            get { return GetValue(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }

        /// <summary>
        /// Identifiant unique de l'unité de contenance normale
        /// </summary>
        public Guid? UnitId
        {
            get { return GetValue(UnitIdProperty); }
            set { SetValue(UnitIdProperty, value); }
        }

        /// <summary>
        /// Quantité
        /// </summary>
        public decimal Quantity
        {
            // Goes through QuantityProperty, bound by the string "Quantity"; renaming the entity
            // member without this string breaks the binding.
            get { return GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        /// <summary>
        /// Permet de réinitialiser les champs secondaires de la ligne en destination
        /// </summary>
        public void Clear()
        {
            // BeginEdit/EndEdit wrap the four resets so they apply as one edit; setting the fields
            // outside this pair could raise a separate change for each field.
            BeginEdit();
            SupplyId = null;
            // Quantity is a non-nullable decimal, so 0 stands for no quantity after a reset.
            Quantity = 0;
            UnitId = null;
            // FarmId is a non-nullable Guid, so Guid.Empty is the reset value here where SupplyId
            // and UnitId use null.
            FarmId = Guid.Empty;
            EndEdit();
        }
    }
}
