using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>
    /// Filter of the list items of characteristics a lookup offers: the ids given (Detail), the first id given (Unique),
    /// else the items of a characteristic, else all the items of the domain.
    /// </summary>
    public class LookupCharacteristicValueFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public List<Guid> IdsToLoad { get; set; }

        public Guid CharacteristicId { get; set; }
    }
}
