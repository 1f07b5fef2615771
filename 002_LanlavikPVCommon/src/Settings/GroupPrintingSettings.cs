using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Settings of the group printing (PV.GroupPrintingSettings): how the documents are assembled and where they go,
    /// page numbers, what the PDF names are made of (short columns: 1 in the name, 0 not), the SFTP account
    /// (PV.GroupPrintingFTPSettings, null when none is stored) and the document categories shown collapsed.
    /// </summary>
    public class GroupPrintingSettings : SettingsBase
    {
        public Guid Id { get; set; }

        public Guid ThirdId { get; set; }

        public PrintingAssembly PrintingAssembly { get; set; }

        public PrintingDestination PrintingDestination { get; set; }

        public short PageNumberDisplayed { get; set; }

        public short IsExtranetPdfName { get; set; }

        public short IsPdfNameWithFarmCode { get; set; }

        public short IsPdfNameWithFarmSIRET { get; set; }

        public short IsPdfNameWithFarmPACId { get; set; }

        public short IsPdfNameWithFarmName { get; set; }

        public short IsPdfNameWithGroupPrintingName { get; set; }

        public short IsPdfNameWithHarvestYear { get; set; }

        public short IsPdfNameWithTimeStamp { get; set; }

        public short IsPdfNameWithCategoryDocCode { get; set; }

        public GroupPrintingSFTPSettings SFTPSettings { get; set; }

        public List<Guid> CollapsedDocumentCategoryIds { get; set; }
    }
}
