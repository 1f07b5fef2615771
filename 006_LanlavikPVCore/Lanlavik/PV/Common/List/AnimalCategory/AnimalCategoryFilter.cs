/*
 * Extends FilterBase with one switch that limits the query to categories visible in lists.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    /// <summary>Filter of the animal categories.</summary>
    public class AnimalCategoryFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public bool DisplayOnlyVisibleInList { get; set; }
    }
}
