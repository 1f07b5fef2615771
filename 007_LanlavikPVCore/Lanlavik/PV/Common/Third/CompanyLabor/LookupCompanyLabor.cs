/*
 * Company staff lookup entry on top of LookupEntity, with name parts, visibility and admin flags,
 * and the Guid of the owning company.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    public class LookupCompanyLabor : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string FirstName { get; set; }

        public string Name { get; set; }

        public bool IsVisible { get; set; }

        public Guid CompanyId { get; set; }

        public bool IsAdmin { get; set; }
    }
}
