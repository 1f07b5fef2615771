/*
 * A lookup entry for a transport kind, keyed by an int Id and shown through Label rather than a
 * Name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Export
{
    public class LookupTransportKind
    {
        public string Label { get; set; }

        public int Id { get; set; }
    }
}
