/*
 * WelmeTo farm record with a domain id, farm and farm group Guids, and the national id, name and
 * city kept as strings.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToFarm
    {
        public int DomainId { get; set; }

        public Guid Id { get; set; }

        public Guid FarmGroupId { get; set; }

        public string NationalId { get; set; }

        public string Name { get; set; }

        public string City { get; set; }
    }
}
