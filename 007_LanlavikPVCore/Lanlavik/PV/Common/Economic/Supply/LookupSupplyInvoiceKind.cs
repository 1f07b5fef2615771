/*
 * Holds one supply invoice kind as a lookup entry: an integer Id with its display Name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply
{
    public class LookupSupplyInvoiceKind
    {
        public string Name { get; set; }

        public int Id { get; set; }
    }
}
