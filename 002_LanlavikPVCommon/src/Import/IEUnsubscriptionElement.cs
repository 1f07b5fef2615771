using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An element (action, plot...) taken out of the subscription it was imported by (PV.IEUnsubscriptionElement).</summary>
    public class IEUnsubscriptionElement
    {
        /// <summary>Id of the element.</summary>
        public Guid ElementId { get; set; }

        /// <summary>Concept of the element.</summary>
        public Concept Concept { get; set; }

        public string SubscriptionCode { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }
    }
}
