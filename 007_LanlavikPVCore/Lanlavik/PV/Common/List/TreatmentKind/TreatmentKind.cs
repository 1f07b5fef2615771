/*
 * A treatment kind keyed by a Guid, with a Name and a Code and an optional link to a national
 * treatment kind.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.TreatmentKind
{
    public class TreatmentKind
    {
        public Guid Id { get; set; }

        public Guid? NationalTreatmentKindId { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
