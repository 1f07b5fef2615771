/*
 * Extends FilterBase with an optional int species id; null means no id was given.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Filter of the botanical species.</summary>
    public class BotanicalSpeciesFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {

        public int? BotanicalSpeciesId { get; set; }
    }
}
