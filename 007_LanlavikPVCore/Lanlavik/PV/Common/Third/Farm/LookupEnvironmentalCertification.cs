/*
 * Lookup entry that pairs a short id with a certification name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LookupEnvironmentalCertification
    {

        public short Id { get; set; }

        public string Name { get; set; }
    }
}
