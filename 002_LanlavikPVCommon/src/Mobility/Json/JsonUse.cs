namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A use of a phyto as the mobile synchronisation JSON carries it: ids as strings in braces, the sync status of the use.</summary>
    public class JsonUse
    {
        public string Id { get; set; }

        public string CropId { get; set; }

        public string SupplyId { get; set; }

        public string TargetId { get; set; }

        public string TreatmentKindId { get; set; }

        public string NtaId { get; set; }

        public string ZNTResidentKindId { get; set; }

        public string DenominatorUnitId { get; set; }

        public string NationalId { get; set; }

        public int ApplicationMaxCount { get; set; }

        public string EndOfUseDate { get; set; }

        /// <summary>The use applies to every crop.</summary>
        public bool AllCrops { get; set; }

        /// <summary>The use applies to every target.</summary>
        public bool AllTargets { get; set; }

        public string SyncStatus { get; set; }

        public decimal? MinimalDose { get; set; }

        public decimal? ApprovalDose { get; set; }

        public string Cautions { get; set; }

        public int? DAR { get; set; }
    }
}
