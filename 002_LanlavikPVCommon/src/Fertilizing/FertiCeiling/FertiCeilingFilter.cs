/*
 * Fertilization ceiling filter by a list of ceiling ids, plus an info level setting carried with
 * the request.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>Filter of the fertilization ceilings.</summary>
    public class FertiCeilingFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public List<Guid> FertiCeilingIds { get; set; }

        public FertiCeilingInfoLevel FertiCeilingInfoLevel { get; set; }
    }
}
