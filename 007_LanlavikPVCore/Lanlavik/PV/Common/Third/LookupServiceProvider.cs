/*
 * Service provider lookup entry with the same members as LookupWorkProvider: a third kind,
 * optional farm group and company Guids with their names, and a short visibility flag.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupServiceProvider
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public ThirdKinds ThirdKind { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string FarmName { get; set; }

        public Guid? CompanyId { get; set; }

        public string CompanyName { get; set; }

        public short IsVisible { get; set; }
    }
}
