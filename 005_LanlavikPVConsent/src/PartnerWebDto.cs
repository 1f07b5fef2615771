/*
 * Request and response shapes for partners. PartnerWebDto carries Id and a text Code for version
 * 1.0 and lists, while PartnerAllDatasWebDto, returned by the by-id endpoint, has no Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent
{

    public sealed class PartnerWebDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<int>? DomainOwnerships { get; set; }
        /// <summary>
        /// Starts as an empty list, so a body that omits this property does not leave it null.
        /// </summary>
        [EmailList]
        public List<string> SecretEmailAddresses { get; set; } = new List<string>();
        public string Code { get; set; }
    }

    public sealed class PartnerAllDatasWebDto
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public List<string> SecretEmailAddresses { get; set; }
        public List<int> DomainOwnerships { get; set; }
    }
}
