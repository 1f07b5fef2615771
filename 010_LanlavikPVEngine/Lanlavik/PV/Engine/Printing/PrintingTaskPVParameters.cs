using System;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Parameters of a print task: the document parameters the print is made from (the fertilizing method
    /// rule raises its once-per-document flags in their <see cref="DocumentParametersBase.UniqueFieldsParameters"/>),
    /// the document printed, how it is output (preview, PDF, printer; one file or a file per sheet; where the files go)
    /// and the printing the print screen asked for. The task runs under the printed document's id (<see cref="Lanlavik.PV.Common.Task.TaskPVParameters.TaskPVId"/>).</summary>
    public class PrintingTaskPVParameters : Lanlavik.PV.Common.Task.TaskPVParameters
    {
        public DocumentParametersBase DocumentParameters { get; set; }

        /// <summary>The name of the printed document (the title of its preview).</summary>
        public string DocumentName { get; set; }

        public DocumentCodes DocumentCode { get; set; }

        public DocumentKinds DocumentKind { get; set; }

        /// <summary>How the document is output.</summary>
        public PrintingKinds PrintingKind { get; set; }

        /// <summary>How the documents of a grouped printing are put together.</summary>
        public PrintingAssembly PrintingAssembly { get; set; }

        /// <summary>Where the documents of a grouped printing go.</summary>
        public PrintingDestination PrintingDestination { get; set; }

        /// <summary>The name of the file the document is exported to.</summary>
        public string FileName { get; set; }

        /// <summary>The folder the PDF files are written to.</summary>
        public string PdfPath { get; set; }

        /// <summary>The folder an export is written to.</summary>
        public string ExportDirectory { get; set; }

        /// <summary>The SFTP server the exported files are uploaded to (a grouped printing sent by SFTP).</summary>
        public GroupPrintingSFTPSettings SFTPSettings { get; set; }

        /// <summary>Whether the task runs with no user in front of it (no wait dialog, no message box).</summary>
        public bool IsAsync { get; set; }

        /// <summary>Whether the document is rendered during a PDF import (no wait dialog).</summary>
        public bool IsPDFImport { get; set; }

        /// <summary>Whether the preview is one of a grouped printing.</summary>
        public bool IsGrpPrintingPreview { get; set; }

        /// <summary>Whether the printing is a preview asked again after the filter was changed.</summary>
        public bool ChangeFilterPreviewExecuting { get; set; }

        /// <summary>The rendering of the document once previewed (the client's document render), which its preview
        /// finds its task parameters by.</summary>
        public object DocumentRender { get; set; }

        /// <summary>The parameters of the printing that only the client holds (a map printed with its view).</summary>
        public PrintingLocalParameters LocalParameters { get; set; }

        // The printing the print screen asked for, one a kind of entity printed.
        public ActionPrintings ActionPrinting { get; set; }

        public EquipmentPrintings EquipmentPrinting { get; set; }

        public FarmLaborPrintings FarmLaborPrinting { get; set; }

        public FarmPrintings FarmPrinting { get; set; }

        public FertilizerDeliveryNotePrintings FertilizerDeliveryNotePrinting { get; set; }

        public HarvestPrintings HarvestPrinting { get; set; }

        public PlotPrintings PlotPrinting { get; set; }

        public SpreadingUnitPrintings SpreadingUnitPrinting { get; set; }
    }
}
