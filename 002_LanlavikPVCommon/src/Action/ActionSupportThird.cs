namespace Lanlavik.PV.Common.Action
{
    /// <summary>Work of a third on one plot of an action: Quantity is its duration.</summary>
    public class ActionSupportThird : ActionSupportProdFact
    {
        /// <summary>A deep copy (as the action's own), for a generated or split action.</summary>
        public ActionSupportThird Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }

        /// <summary>Quantity worked when paid by the piece.</summary>
        public decimal PieceWorkQuantity { get; set; }

        /// <summary>Order of the share among the action's supports; null: after the others.</summary>
        public int? Order { get; set; }
    }
}
