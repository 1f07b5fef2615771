/*
 * Computed right lookup entry whose nullable DocumentKindId has the same type and name as
 * LookupDocumentKind's id.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class LookupComputedRight
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int? DocumentKindId { get; set; }
    }
}
