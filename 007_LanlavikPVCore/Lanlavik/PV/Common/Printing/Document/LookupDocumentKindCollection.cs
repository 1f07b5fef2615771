/*
 * A List of LookupDocumentKind entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Document
{
    public class LookupDocumentKindCollection : List<LookupDocumentKind>
    {
    }
}
