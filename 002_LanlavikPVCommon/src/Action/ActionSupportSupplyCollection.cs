namespace Lanlavik.PV.Common.Action
{
    /// <summary>The shares of a supply on the plots (supports) of an action.</summary>
    public class ActionSupportSupplyCollection : ActionSupportProdFactCollection<ActionSupportSupply>
    {
    }
}
