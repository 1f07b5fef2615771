using System;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule
    {
        /// <summary>
        /// The operation a new action takes: the only operation offered for the plots, or the one chosen for the actions
        /// added before; null (or empty) when there is none, the user then choosing it.
        /// </summary>
        public Guid? DefaultOperationId { get; set; }
    }
}
