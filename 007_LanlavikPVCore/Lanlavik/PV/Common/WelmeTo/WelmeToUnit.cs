/*
 * WelmeTo unit record with a domain id, a Guid and a symbol string.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToUnit
    {
        public int DomainId { get; set; }

        public Guid Id { get; set; }

        public string Symbol { get; set; }
    }
}
