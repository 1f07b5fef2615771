using System;
using Lanlavik.PV.Common.Platform;

namespace Lanlavik.PV.Common.Contracts.Platform
{
    /// <summary>
    /// An import or export order of a partner platform: the task (IEId) and domain it is for, who is told of its outcome,
    /// the file (import) or the data asked (export), and the partner's country and minimal compatible version.
    /// It is kept whole, as JSON, in the parameters of the task instance it gives.
    /// </summary>
    public class PlatformIEOrderParameters
    {
        public Guid IEId { get; set; }

        public int DomainId { get; set; }

        public int SubscriberDomainId { get; set; }

        public int ServiceId { get; set; }

        public Guid? DataOrderId { get; set; }

        /// <summary>Mail addresses told of a failure.</summary>
        public string ErrorEmails { get; set; }

        /// <summary>Mail addresses told of a success.</summary>
        public string SuccesEmails { get; set; }

        /// <summary>The file to import.</summary>
        public string FileName { get; set; }

        /// <summary>The data to export.</summary>
        public IEDataFilter DataFilter { get; set; }

        /// <summary>The lowest application version the platform works with, as "major.minor.build".</summary>
        public string CompatibleMiniVersion { get; set; }

        public string PartnerCountryCode { get; set; }
    }
}
