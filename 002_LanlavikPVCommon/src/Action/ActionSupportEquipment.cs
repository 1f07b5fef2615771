namespace Lanlavik.PV.Common.Action
{
    /// <summary>Use of an equipment on one plot of an action: Quantity is its duration.</summary>
    public class ActionSupportEquipment : ActionSupportProdFact
    {
        /// <summary>Order of the share among the action's supports; null: after the others.</summary>
        public int? SupportOrder { get; set; }
    }
}
