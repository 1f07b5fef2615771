using System;
using System.Collections.Generic;
using System.Windows.Input;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Base of the print modules: the module of a print screen, over the document parameters the document is printed
    /// with. It holds the document chosen (<see cref="DocumentId"/>, a document of its <see cref="DocumentKind"/>) and
    /// answers the printing commands of the screen (<see cref="PrintingCommands"/>: preview, print, export to PDF) while
    /// <see cref="PrintingCommandsCanExecute"/> allows them. Each print module takes its own parameters from the
    /// parameters the screen is opened with (<see cref="InitSpecificParameters"/>), saves them with the document's print
    /// settings (<see cref="SaveSpecificParameters"/>) and adds its selection to the print task
    /// (<see cref="InitializePrintingTaskPVParameters"/>).
    /// </summary>
    /// <typeparam name="TDocumentParameters">The document parameters the module prints with.</typeparam>
    public partial class DocumentPrintingModuleBase<TDocumentParameters> : UIModuleBase<TDocumentParameters> where TDocumentParameters : DocumentParametersBase
    {
        #region DependencyProperties

        /// <summary>
        /// The id of the document chosen. Print modules follow its changes to load the print settings of the document.
        /// </summary>
        public static readonly ViewValueProperty<DocumentPrintingModuleBase<TDocumentParameters>, Guid> DocumentIdProperty
            = new ViewValueProperty<DocumentPrintingModuleBase<TDocumentParameters>, Guid>(nameof(DocumentId));

        #endregion

        #region Constructors

        public DocumentPrintingModuleBase()
        {
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The id of the document chosen.
        /// </summary>
        public Guid DocumentId
        {
            get { return GetValue(DocumentIdProperty); }
            set { SetValue(DocumentIdProperty, value); }
        }

        /// <summary>
        /// The kind of the documents the module prints.
        /// </summary>
        public DocumentKinds DocumentKind { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Chooses the document of the given code (the document the screen is opened on); the chosen document stays
        /// as it is when no document has that code.
        /// </summary>
        protected void InitializeLookupDocumentPrinting(DocumentCodes documentCode)
        {
            Guid documentId = InstanceFor(LookupDocumentDataProvider.ContextDescription).CodeToKey(documentCode.ToString(), out BusinessResult businessResult);
            if (CheckBusinessResult(businessResult) && documentId != Guid.Empty)
            {
                DocumentId = documentId;
            }
        }

        /// <summary>
        /// Whether the printing commands may run: a document is chosen and no input of the module is in error.
        /// </summary>
        protected virtual bool PrintingCommandsCanExecute()
        {
            return DocumentId != Guid.Empty && PropertiesViolations.Count == 0;
        }

        /// <summary>
        /// Takes the module's own parameters from the parameters the print screen is opened with.
        /// </summary>
        protected virtual void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
        }

        /// <summary>
        /// Saves the module's own parameters with the print settings of the chosen document, before it is printed.
        /// </summary>
        protected virtual void SaveSpecificParameters()
        {
        }

        /// <summary>
        /// The parameters of the print task of the chosen document: the task runs under the document's id, with the
        /// module's document parameters (the document alone in their documents).
        /// </summary>
        protected virtual PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            LookupDocument document = InstanceFor(LookupDocumentDataProvider.ContextDescription).GetEntity(DocumentId);
            DocumentParametersBase documentParameters = Entity ?? new DocumentParametersBase();
            documentParameters.DocumentIds = new List<Guid> { DocumentId };

            var printingTaskPVParameters = new PrintingTaskPVParameters
            {
                TaskPVId = DocumentId,
                DocumentKind = DocumentKind,
                DocumentName = document?.Name,
                DocumentParameters = documentParameters
            };
            if (document != null && Enum.TryParse(document.Code, out DocumentCodes documentCode))
            {
                printingTaskPVParameters.DocumentCode = documentCode;
            }
            return printingTaskPVParameters;
        }

        /// <summary>
        /// Prints the chosen document the given way (written with the print task's manager, which it runs).
        /// </summary>
        partial void ExecutePrinting(PrintingKinds printingKind);

        private static PrintingKinds? PrintingKindOf(ICommand command)
        {
            if (command == PrintingCommands.PreviewCommand)
                return PrintingKinds.Preview;
            if (command == PrintingCommands.PrintCommand)
                return PrintingKinds.Printer;
            if (command == PrintingCommands.ExportToPdfCommand)
                return PrintingKinds.PDF;
            return null;
        }

        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            if (PrintingKindOf(e.Command) != null)
            {
                e.CanExecute = PrintingCommandsCanExecute();
            }
        }

        private void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            PrintingKinds? printingKind = PrintingKindOf(e.Command);
            if (printingKind != null)
            {
                ExecutePrinting(printingKind.Value);
                e.Handled = true;
            }
        }

        #endregion
    }
}
