using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A third (operator, company) taking part in an action.</summary>
    public class ActionThird
    {
        /// <summary>Id of the third.</summary>
        public Guid ProdFactId { get; set; }
    }
}
