using System;

namespace Lanlavik.PV.Common.Advice
{
    /// <summary>An advice given to a farm: its closing and publication state (1 = yes, the smallint columns the DAL reads)
    /// and the third who closed it; the farm list of the advices adds the farm's figures, states and benefits.</summary>
    public class Advice : Lanlavik.PV.Common.Fertilizing.IFertiDataAdvice
    {
        public Guid Id { get; set; }

        public short IsClosed { get; set; }

        public DateTime? ClosingDate { get; set; }

        public short IsPublished { get; set; }

        public Guid ThirdId { get; set; }

        public Guid FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public DateTime AdviceDate { get; set; }

        public AdviceKind AdviceKind { get; set; }

        /// <summary>1 when the advice was updated since it was given.</summary>
        public short IsUpdated { get; set; }

        /// <summary>The user is told the advice was initialized.</summary>
        public bool NeedShowInitializationMessage { get; set; }

        /// <summary>The fertilizing part of the advice (its pasture data), when it was loaded or initialized.</summary>
        public Fertilizing.FertiAdvice FertiAdvice { get; set; }

        public string FarmName { get; set; }

        public string FarmCode { get; set; }

        public string CompanyName { get; set; }

        public int PlotNumber { get; set; }

        /// <summary>Surface of the farm's plots, in hectares.</summary>
        public decimal PlotSurface { get; set; }

        /// <summary>First name and name of the third who closed the advice.</summary>
        public string ClosedBy { get; set; }

        public bool IsCurrentAdviceInitialized { get; set; }

        public bool IsCurrentAdviceFinished { get; set; }

        /// <summary>The farm had an advice in the previous harvest year.</summary>
        public bool IsPreviousAdviceInitialized { get; set; }

        public bool IsFarmstarValidated { get; set; }

        public bool IsAbelioValidated { get; set; }

        public bool IsAirinovValidated { get; set; }

        // The farm's benefits of the harvest year, one a benefit kind (CommonEntityTypePV).
        public Third.Farm.Benefit ParcelsBenefit { get; set; }

        public Third.Farm.Benefit ManurePlanBenefit { get; set; }

        public Third.Farm.Benefit FertilizerDiaryBenefit { get; set; }

        public Third.Farm.Benefit PhytoDiaryBenefit { get; set; }

        public Third.Farm.Benefit TraceabilityBenefit { get; set; }

        public Third.Farm.Benefit PACDeclarationBenefit { get; set; }

        public Third.Farm.Benefit SpreadingPlanMOBenefit { get; set; }

        public Third.Farm.Benefit SpreadingPlanZNTBenefit { get; set; }

        public Third.Farm.Benefit EconomicMonitoringBenefit { get; set; }

        public Third.Farm.Benefit OADFertiBenefit { get; set; }

        public Third.Farm.Benefit FluxDeclarationBenefit { get; set; }
    }
}
