/*
 * Lookup filter on botanical species codes and on a set of ids, where duplicate ids collapse into
 * one.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class LookupFertiBotanicalSpeciesFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public List<string> Codes { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }
    }
}
