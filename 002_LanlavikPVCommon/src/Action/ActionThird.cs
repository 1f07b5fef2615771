namespace Lanlavik.PV.Common.Action
{
    /// <summary>A third (operator, contractor) taking part in an action; ProdFactId is the third's id.</summary>
    public class ActionThird : ActionProdFact<ActionSupportThird>
    {
        /// <summary>A deep copy with its shares on the plots, for the untouched copy of an action.</summary>
        public object Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }
    }
}
