namespace Lanlavik.PV.Common.Action
{
    /// <summary>Use of an equipment on one plot of an action: Quantity is its duration.</summary>
    public class ActionSupportEquipment : ActionSupportProdFact
    {
    }
}
