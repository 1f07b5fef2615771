/*
 * WelmeTo equipment kind with a domain id, an integer id and a name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToEquipmentKind
    {
        public int DomainId { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
