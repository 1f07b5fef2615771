/*
 * Lookup entry that pairs an integer document kind id with its display name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Document
{
    public class LookupDocumentKind
    {
        public int DocumentKindId { get; set; }

        public string Name { get; set; }
    }
}
