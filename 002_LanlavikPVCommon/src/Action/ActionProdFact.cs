using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A production factor (supply, third, equipment...) used by an action, with its shares on the action's plots.</summary>
    public class ActionProdFact<T> where T : ActionSupportProdFact
    {
        public Guid ActionId { get; set; }

        /// <summary>Id of the production factor.</summary>
        public Guid ProdFactId { get; set; }

        public ActionSupportProdFactCollection<T> ActionSupportProdFacts { get; set; } = new ActionSupportProdFactCollection<T>();
    }
}
