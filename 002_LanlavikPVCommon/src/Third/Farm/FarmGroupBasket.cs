using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A farm group offered by the organism mobility wizard, with its farms.</summary>
    public class FarmGroupBasket
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<FarmBasket> FarmBaskets { get; set; }
    }
}
