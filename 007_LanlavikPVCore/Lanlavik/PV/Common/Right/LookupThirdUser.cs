/*
 * Lookup entry for a user tied to a third by Guid, carrying name parts, a login, a company name
 * and a farm group name, all as plain strings.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class LookupThirdUser
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public Guid ThirdId { get; set; }

        public string Login { get; set; }

        public string CompanyName { get; set; }

        public string FarmGroupName { get; set; }
    }
}
