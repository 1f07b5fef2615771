/*
 * A plain record of one external third for lookups: its identity, kind and names, and the optional
 * farm group and company it belongs to, each with a display name. IsVisible is a short, not a
 * bool.
 */
using System;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>Lookup of an external third: its identifier and roles.</summary>
    public class LookupExternalThird
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public ThirdKinds ThirdKind { get; set; }

        public string FirstName { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string FarmName { get; set; }

        public Guid? CompanyId { get; set; }

        public string CompanyName { get; set; }

        public short IsVisible { get; set; }
    }
}
