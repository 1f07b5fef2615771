using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Invoice label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class InvoiceRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string BellatroComptaCode { get; set; }

        public DateTime? EntryDate { get; set; }

        public Guid? FarmId { get; set; }

        public Guid? SupplyEntryKindId { get; set; }
    }
}
