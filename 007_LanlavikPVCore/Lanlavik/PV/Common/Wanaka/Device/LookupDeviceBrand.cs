/*
 * Device brand lookup entry with an integer id, a display name and a code string.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka.Device
{
    public class LookupDeviceBrand
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
