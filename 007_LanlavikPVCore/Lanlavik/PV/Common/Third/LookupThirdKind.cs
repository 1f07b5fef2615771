/*
 * Third kind lookup entry with an int id and an optional image Guid.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupThirdKind
    {
        public int Id { get; set; }

        public Guid? ImageId { get; set; }
    }
}
