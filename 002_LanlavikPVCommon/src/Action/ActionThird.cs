namespace Lanlavik.PV.Common.Action
{
    /// <summary>A third (operator, contractor) taking part in an action; ProdFactId is the third's id.</summary>
    public class ActionThird : ActionProdFact<ActionSupportThird>
    {
    }
}
