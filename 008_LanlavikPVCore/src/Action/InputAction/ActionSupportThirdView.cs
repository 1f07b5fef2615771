/*
 * Adds a piece-work quantity, stored through its own PieceWorkQuantityProperty descriptor, to the
 * shared support entry view, whose quantity, ratio and support handling it inherits unchanged.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action.InputAction
{
    public class ActionSupportThirdView : ActionSupportProdFactView<ActionSupportThird, ActionSupportThirdView>
    {
        public ActionSupportThirdView() : base()
        {
        }

        #region Properties

        /// <summary>
        /// Quantité de travail à la pièce
        /// </summary>
        public decimal PieceWorkQuantity
        {
            // Kept apart from the inherited Quantity; none of the inherited ratio or quantity
            // updates read or write it.
            get { return this.GetValue<decimal>(PieceWorkQuantityProperty); }
            set { this.SetValue(PieceWorkQuantityProperty, value); }
        }

        #endregion

        #region Properties descriptions

        /// <summary>
        /// Quantité de travail à la pièce property
        /// </summary>
        public static readonly EntityValueProperty<ActionSupportThird, ActionSupportThirdView, decimal> PieceWorkQuantityProperty = new EntityValueProperty<ActionSupportThird, ActionSupportThirdView, decimal>("PieceWorkQuantity");

        #endregion
    }
}
