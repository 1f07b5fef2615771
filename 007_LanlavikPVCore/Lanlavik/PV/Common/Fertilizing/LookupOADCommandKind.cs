/*
 * A lookup entry that pairs an int Id with a Name for OAD command kinds.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class LookupOADCommandKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
