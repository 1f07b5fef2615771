namespace Lanlavik.PV.Common.Action
{
    /// <summary>An equipment used by an action; ProdFactId is the equipment's id.</summary>
    public class ActionEquipment : ActionProdFact<ActionSupportEquipment>
    {
    }
}
