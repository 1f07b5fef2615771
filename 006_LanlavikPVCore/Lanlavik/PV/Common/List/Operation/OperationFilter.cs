/*
 * Extends FilterBase with switches for applying rights and for used-only operations, and the
 * support kinds to exclude.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Filter of the operations.</summary>
    public class OperationFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public bool ApplyRights { get; set; }

        public bool OnlyLoadUsed { get; set; }

        /// <summary>
        /// An enum value, 0 when unset.
        /// </summary>
        public Lanlavik.PV.Common.Action.Support.SupportKinds ExcludedSupportKinds { get; set; }
    }
}
