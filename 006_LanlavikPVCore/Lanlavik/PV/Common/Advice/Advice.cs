using System;

namespace Lanlavik.PV.Common.Advice
{
    /// <summary>An advice given to a farm: its closing and publication state (bytes, 1 = yes) and the third who closed it.</summary>
    public class Advice
    {
        public Guid Id { get; set; }

        public byte IsClosed { get; set; }

        public DateTime? ClosingDate { get; set; }

        public byte IsPublished { get; set; }

        public Guid ThirdId { get; set; }

        public Guid FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public DateTime AdviceDate { get; set; }

        public AdviceKind AdviceKind { get; set; }

        /// <summary>1 when the advice was updated since it was given.</summary>
        public byte IsUpdated { get; set; }

        /// <summary>The user is told the advice was initialized.</summary>
        public bool NeedShowInitializationMessage { get; set; }

        /// <summary>The fertilizing part of the advice (its pasture data), when it was loaded or initialized.</summary>
        public Fertilizing.FertiAdvice FertiAdvice { get; set; }
    }
}
