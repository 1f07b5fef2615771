/*
 * Lookup entry that pairs an int id with a display name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LookupFarmBenefitKind
    {

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
