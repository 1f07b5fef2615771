/*
 * An interplanting cover lookup entry whose Id is a short rather than an int.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.PACList
{
    public class LookupInterplantingCover
    {
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
