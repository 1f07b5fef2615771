/*
 * Extends FilterBase with a data kind to match and a switch for applying rights.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Motivation
{
    /// <summary>Filter of the motivations.</summary>
    public class MotivationFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public DataKinds DataKind { get; set; }

        public bool ApplyRights { get; set; }
    }
}
