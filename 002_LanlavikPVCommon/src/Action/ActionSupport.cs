using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A support (plot) an action works on: a row of PV.ActionSupport, the entity its SQL errors are reported for.</summary>
    public class ActionSupport
    {
        /// <summary>The guidance drawn for the support, if any (deleted with the support).</summary>
        public Guid? GuidanceId { get; set; }

        public Guid ActionId { get; set; }

        public Guid SupportId { get; set; }
    }
}
