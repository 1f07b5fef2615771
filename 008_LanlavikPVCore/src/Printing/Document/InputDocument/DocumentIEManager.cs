/*
 * Moves printing documents between the customer domain and ".rptx" XML files, each file holding
 * one document with its reports embedded as Base64 text. Import parses the chosen file and asks
 * the document service whether the first document's code is already in use. It then saves the
 * reports first, so that every report carries a server Id, and adds or updates the document
 * itself. The result of that code check travels through a shared BusinessResult: success means
 * "add", failure means "update the document with the same code". Export writes the first selected
 * document in the same element layout that import reads, and both remember the folder of the last
 * file in the domain printing settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using System.Xml;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.Report;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing.Document.InputDocument
{
    using Document = Lanlavik.PV.Common.Printing.Document.Document;
    using Report = Lanlavik.PV.Common.Printing.Report.Report;

    #region DocumentIEManager

    /// <summary>
    /// Holds only static entry points; the private constructor keeps it from being instantiated.
    /// </summary>
    public sealed class DocumentIEManager
    {
        private DocumentIEManager()
        {
        }

        #region Methods

        /// <summary>
        /// Runs the whole import interactively. Returns true only when the file was read, its
        /// reports and document were stored, and the last-folder setting was saved. A cancelled
        /// dialog, an unreadable file or any service violation returns false.
        /// </summary>
        public static bool ImportDocuments()
        {
            // Falls back to the user's documents folder when no last path is stored.
            string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            ReportCollection customerDomainReports;

            // Fichier de paramètre courant
            PrintingSettings settings = ServiceProviderHelper<ISettingsService>.Instance.LoadPrinting(PVContextLevel.Domain, out BusinessResult businessResult);
            // The businessResult from this load is never checked; the document check below
            // overwrites it.
            if(settings != null && !string.IsNullOrEmpty(settings.LastRptxPath))
            {
                initialDirectory = settings.LastRptxPath;
            }
            OpenFileDialog importDialog = OpenDialogHelper.GetOpenFileDialog(ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.importFileSelectorTitle"),
                                                                  true,
                                                                  "rptx",
                                                                  ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.rptxFilter"),
                                                                  initialDirectory,
                                                                  string.Empty);
            // Any answer other than OK returns false without calling any service.
            if(importDialog.ShowDialog() == DialogResult.OK)
            {
                List<Document> newDocuments = new List<Document>();
                // Any exception while parsing is swallowed and reported as false. This covers a
                // missing attribute, a non-numeric DocumentKindId, bad Base64, or a Document
                // without a Reports element.
                try
                {
                    XmlDocument xmlFile = new XmlDocument();
                    // A null resolver stops the parser from fetching external DTDs or entities
                    // that the file references.
                    xmlFile.XmlResolver = null;
                    xmlFile.Load(importDialog.FileName);
                    // Selects the Document children of the root, whatever the root element is
                    // named; export writes them under Documents.
                    XmlNodeList xmlDocuments = xmlFile.DocumentElement.SelectNodes("Document");
                    ExtractDocumentsFromXml(newDocuments, xmlDocuments);
                }
                catch
                {
                    // Fichier invalide
                    return false;
                }

                // A well-formed file with no Document element yields an empty list and ends here.
                if(newDocuments.Count == 0)
                {
                    return false;
                }

                // Vérification du document
                Document newDocument = newDocuments[0];
                // Only the first document is imported; any others in the file are ignored. Import
                // stops if its code already exists and the user declines the update. If the user
                // accepts, businessResult stays failing, which later selects the update branch.
                if(!UpdateDocumentIfNeeded(out businessResult, newDocument))
                {
                    return false;
                }

                // Récupère les documents du domaine client
                BusinessResult<DocumentCollection> customerDomainBr = ServiceProviderHelper<IInputDocumentService>.Instance.LoadDocuments(true);

                // Existing documents are needed so AddOrUpdateDocument can look up the one with
                // the same code.
                if(customerDomainBr.HasViolations())
                {
                    return false;
                }

                DocumentCollection customerDomainDocuments = customerDomainBr.Value;

                // Récupère les rapports du domaine client
                using(ReportReponseBase reportReponse = ServiceProviderHelper<IInputReportStreamingService>.Instance.LoadReports(new RequestReportParameters
                                                                                                                               {
                                                                                                                                   Filter = new ReportFilter { OnlyLoadFromCustomerDomain = true },
                                                                                                                                   InfoLevel = ReportInfoLevel.Default
                                                                                                                               }))
                {
                    // Domain reports are loaded so imported reports can be matched by name. The
                    // response is disposed when the block ends, after its stream has been
                    // deserialized.
                    if(reportReponse.Br.HasViolations())
                    {
                        return false;
                    }
                    customerDomainReports = ReportSerializer.Deserialize(reportReponse.Stream);
                }

                // Enregistrement les nouveaux reports et maj les reports existants
                if(!AddOrUpdateReports(customerDomainReports, newDocument))
                {
                    // Reports must be stored before the document, because AddOrUpdateReports
                    // writes server Ids into newDocument.Reports and those Ids are then saved with
                    // the document.
                    return false;
                }

                // Enregistrement le nouveau document ou maj du document
                AddOrUpdateDocument(ref businessResult, newDocument, customerDomainDocuments);

                // Settings are saved only when the document was stored. If saving them fails,
                // import returns false even though the document is already in place.
                if(businessResult.IsSuccess)
                {
                    // Maj du fichier de paramètre
                    string fileDirectory = new FileInfo(importDialog.FileName).DirectoryName;
                    // LoadPrinting may return null when no settings were saved yet, so a fresh
                    // settings object is created.
                    if(settings == null)
                    {
                        settings = new PrintingSettings();
                    }
                    settings.LastRptxPath = fileDirectory;
                    ServiceProviderHelper<ISettingsService>.Instance.SavePrinting(settings, PVContextLevel.Domain, out businessResult);
                }

                return businessResult.IsSuccess;
            }

            return false;
        }

        /// <summary>
        /// Chooses between adding and updating from the incoming businessResult: success from
        /// CheckDocument means the code is free, failure means the user accepted to overwrite.
        /// Example: importing code "PAC01" while "PAC01" exists gives a failing result. The stored
        /// document's Id is then copied onto the import and UpdateDocument is called. If no
        /// document with that code is found, nothing is saved and the result stays failing.
        /// </summary>
        private static void AddOrUpdateDocument(ref BusinessResult businessResult, Document document, DocumentCollection customerDomainDocuments)
        {
            if(businessResult.IsSuccess)
            {
                // Le document n'existe pas dans le domaine client : on l'enregistre
                Document docClone = CloneableManager.DeepCopy(document);
                // Binaries are cleared on a deep copy, so the document call carries only report
                // references. The original keeps the content already sent through the report
                // streaming service.
                foreach(Report report in docClone.Reports)
                {
                    report.IfmBinary = null;
                }

                businessResult = ServiceProviderHelper<IInputDocumentService>.Instance.AddDocument(docClone);
            }
            else
            {
                // Le document existe déjà
                Document customerDomainDocument = customerDomainDocuments.Find(x => x.DocumentDescription.Code == document.DocumentDescription.Code);

                // The Id copied onto the imported document makes the service update the existing
                // record instead of creating a new one.
                if(customerDomainDocument != null)
                {
                    // Maj du document
                    document.Id = customerDomainDocument.Id;
                    Document docClone = CloneableManager.DeepCopy(document);
                    foreach(Report report in docClone.Reports)
                    {
                        report.IfmBinary = null;
                    }
                    businessResult = ServiceProviderHelper<IInputDocumentService>.Instance.UpdateDocument(docClone);
                }
            }
        }

        /// <summary>
        /// Splits the document's reports into new and existing ones by matching names against the
        /// domain reports, ignoring case. For example, an imported "Invoice" matches a stored
        /// "INVOICE" and takes its Id. New reports are added first, then existing ones are updated
        /// in one stream call. At the first service violation the violation is shown and false is
        /// returned.
        /// </summary>
        private static bool AddOrUpdateReports(ReportCollection customerDomainReports, Document document)
        {
            ReportCollection addedReports = new ReportCollection();
            ReportCollection updatedReports = new ReportCollection();

            foreach(var report in document.Reports)
            {
                Report customerDomainReport = customerDomainReports.Find(x => string.Equals(x.Name, report.Name, StringComparison.OrdinalIgnoreCase));
                if(customerDomainReport == null)
                {
                    addedReports.Add(report);
                }
                else
                {
                    // Takes the stored Id so the update targets the existing report and the
                    // document later references it.
                    report.Id = customerDomainReport.Id;
                    updatedReports.Add(report);
                }
            }

            // Enregistrement les nouveaux reports
            if(!AddReports(addedReports))
            {
                return false;
            }

            // Maj des reports existants
            if(updatedReports.Count > 0)
            {
                // The update request is sent only when at least one report matched, so no empty
                // stream goes out.
                using(ReportStreamParameters updateReportParameter = (new ReportStreamParameters { Stream = new ReportStream(updatedReports) }))
                {
                    var updateResponse = ServiceProviderHelper<IInputReportStreamingService>.Instance.UpdateReports(updateReportParameter);
                    updateResponse.Dispose();
                    if(updateResponse.Br.HasViolations())
                    {
                        UIBusinessResultHelper.ShowViolations(updateResponse.Br, false);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sends all new reports in one stream, then reloads the domain reports and matches names
        /// again, ignoring case, to learn the Ids given to them. Returns true at once when the list
        /// is empty. Returns false without a message if an added report cannot be found after the
        /// reload.
        /// </summary>
        private static bool AddReports(ReportCollection addedReports)
        {
            if(addedReports.Count > 0)
            {
                using(ReportStreamParameters addReportParameter = (new ReportStreamParameters { Stream = new ReportStream(addedReports) }))
                {
                    var addResponse = ServiceProviderHelper<IInputReportStreamingService>.Instance.AddReport(addReportParameter);
                    addResponse.Dispose();
                    if(addResponse.Br.HasViolations())
                    {
                        UIBusinessResultHelper.ShowViolations(addResponse.Br, false);
                        return false;
                    }
                    using(var loadReports = ServiceProviderHelper<IInputReportStreamingService>.Instance.LoadReports(new RequestReportParameters
                                                                                                                     {
                                                                                                                         Filter = new ReportFilter { OnlyLoadFromCustomerDomain = true },
                                                                                                                         InfoLevel = ReportInfoLevel.Default
                                                                                                                     }))
                    {
                        if(loadReports.Br.HasViolations())
                        {
                            UIBusinessResultHelper.ShowViolations(loadReports.Br, false);
                            return false;
                        }
                        // Les reports du domaine client
                        ReportCollection customerDomainReports = ReportSerializer.Deserialize(loadReports.Stream);
                        // Récup Id des reports
                        foreach(Report addedReport in addedReports)
                        {
                            Report customerDomainReport = customerDomainReports.Find(x => string.Equals(x.Name, addedReport.Name, StringComparison.OrdinalIgnoreCase));
                            if(customerDomainReport != null)
                            {
                                // The Id is written into the report object owned by the imported
                                // document, so AddOrUpdateDocument stores it with the document.
                                addedReport.Id = customerDomainReport.Id;
                            }
                            else
                            {
                                // Erreur : Le report n'existe pas dans le domaine client
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Asks the document service whether the document can be added; a failure means a document
        /// with the same code exists, and its description comes back. The user is then asked
        /// whether to update it. Yes returns true and leaves the failing businessResult for the
        /// caller; No returns false.
        /// </summary>
        private static bool UpdateDocumentIfNeeded(out BusinessResult businessResult, Document newDocument)
        {
            // Mise à jour du document
            string description = string.Empty;
            // Binaries are removed on a copy so the check does not send report content and the
            // imported streams stay intact.
            Document docClone = CloneableManager.DeepCopy(newDocument);
            foreach(Report report in docClone.Reports)
            {
                report.IfmBinary = null;
            }
            businessResult = ServiceProviderHelper<IInputDocumentService>.Instance.CheckDocument(docClone, out description);

            // Un document avec le même code existe déjà
            if(!businessResult.IsSuccess)
            {
                if(DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.updateDocumentAlreadyExists", description, newDocument.DocumentDescription.Code), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one Document per XML Document node from its Name, Version, DocumentKindId, Code
        /// and IsVisible attributes. A missing attribute throws NullReferenceException and a
        /// non-numeric value throws FormatException, both caught by ImportDocuments.
        /// </summary>
        private static void ExtractDocumentsFromXml(List<Document> documents, XmlNodeList xmlDocuments)
        {
            foreach(XmlNode xmlDocument in xmlDocuments)
            {
                // Numbers are parsed with the invariant culture, so the user's regional settings
                // do not affect the result.
                Document newDocument = new Document
                {
                    DocumentDescription = new DocumentDescription
                    {
                        PrintingDataKind = PrintingDataKind.Report,
                        Name = xmlDocument.Attributes["Name"].InnerText,
                        Version = xmlDocument.Attributes["Version"].InnerText,
                        DocumentKindId = Convert.ToInt32(xmlDocument.Attributes["DocumentKindId"].InnerText, CultureInfo.InvariantCulture),
                        Code = xmlDocument.Attributes["Code"].InnerText,
                        IsVisible = Convert.ToInt16(xmlDocument.Attributes["IsVisible"].InnerText, CultureInfo.InvariantCulture)
                    }
                };
                // The report collection is created before extraction, because ExtractReportFromXml
                // appends to it.
                XmlNodeList xmlReports = xmlDocument.SelectNodes("Reports");
                newDocument.Reports = new ReportCollection();
                ExtractReportFromXml(newDocument, xmlReports);
                documents.Add(newDocument);
            }
        }

        /// <summary>
        /// Reads the Report children of the first Reports node only. Each node's text, which export
        /// writes as CDATA, is decoded from Base64 into a memory stream. If the document has no
        /// Reports node, indexing throws and the import fails.
        /// </summary>
        private static void ExtractReportFromXml(Document newDocument, XmlNodeList xmlReports)
        {
            int order = 0;
            foreach(XmlNode xmlReport in xmlReports[0].SelectNodes("Report"))
            {
                // Order is 1-based and follows file order, so the third Report element gets Order
                // 3.
                order++;
                Report newReport = new Report
                {
                    Name = xmlReport.Attributes["Name"].InnerText,
                    FileName = xmlReport.Attributes["FileName"].InnerText,
                    Version = xmlReport.Attributes["Version"].InnerText,
                    IfmBinary = new MemoryStream(Convert.FromBase64String(xmlReport.InnerText)),
                    Order = order
                };
                newDocument.Reports.Add(newReport);
            }
        }
        #endregion
        #region Export

        /// <summary>
        /// Writes only the first document of the list to a file the user chooses; a null or empty
        /// list does nothing. Errors while writing are shown to the user and leave the settings
        /// unchanged.
        /// </summary>
        public static void ExportDocuments(List<DocumentView> documents)
        {
            if(documents == null || documents.Count < 1)
            {
                return;
            }

            //Un seul document par fichier
            DocumentView document = documents[0];

            // Build du nom du fichier par défaut
            string defaultFileName = document.DocumentDescription.Name + "_v" + document.DocumentDescription.Version + ".rptx";

            // Fichier de paramètre courant
            string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // As on import, the folder of the last .rptx file is the starting point.
            PrintingSettings settings = ServiceProviderHelper<ISettingsService>.Instance.LoadPrinting(PVContextLevel.Domain, out BusinessResult businessResult);

            if(settings != null && !string.IsNullOrEmpty(settings.LastRptxPath))
            {
                initialDirectory = settings.LastRptxPath;
            }

            SaveFileDialog exportDialog = new SaveFileDialog();
            exportDialog.Title = ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.exportFileSelectorTitle");
            exportDialog.DefaultExt = "rptx";
            exportDialog.Filter = ApplicationResources.Instance.GetString("Core.Printing.DocumentPrinting.rptxFilter");
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            exportDialog.RestoreDirectory = true;
            exportDialog.CheckFileExists = false;
            exportDialog.InitialDirectory = initialDirectory;
            // Each run of characters other than letters, digits, space, apostrophe, underscore,
            // dot, @ and Latin-1 accented letters becomes one underscore. For example, name
            // "Diag/PAC" with version "2" gives "Diag_PAC_v2.rptx". The 100 ms timeout bounds the
            // regex run time.
            exportDialog.FileName = Regex.Replace(defaultFileName, @"[^a-zA-Z 0-9'_.@\u00C0-\u00FF]+", "_", RegexOptions.None, TimeSpan.FromMilliseconds(100));

            if(exportDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Creates or empties the file and releases its handle before XmlWriter opens
                    // it again.
                    File.Create(exportDialog.FileName).Close();
                    XmlWriterSettings xmlSettings = new XmlWriterSettings();
                    xmlSettings.Indent = true;
                    // The output is indented and has no XML declaration; XmlDocument.Load on
                    // import does not require one.
                    xmlSettings.OmitXmlDeclaration = true;
                    XmlWriter xmlWriter = XmlWriter.Create(exportDialog.FileName, xmlSettings);

                    // The Documents/Document/Reports/Report layout matches what
                    // ExtractDocumentsFromXml and ExtractReportFromXml read.
                    xmlWriter.WriteStartElement("Documents");
                    // Document
                    xmlWriter.WriteStartElement("Document");
                    xmlWriter.WriteAttributeString("Name", document.DocumentDescription.Name);
                    xmlWriter.WriteAttributeString("Version", document.DocumentDescription.Version);
                    xmlWriter.WriteAttributeString("DocumentKindId", document.DocumentDescription.DocumentKindId.ToString());
                    xmlWriter.WriteAttributeString("Code", document.DocumentDescription.Code);
                    xmlWriter.WriteAttributeString("IsVisible", document.DocumentDescription.IsVisible.ToString());
                    // Reports
                    xmlWriter.WriteStartElement("Reports");
                    foreach(ReportView report in document.Reports)
                    {
                        xmlWriter.WriteStartElement("Report");
                        xmlWriter.WriteAttributeString("Name", report.Name);
                        xmlWriter.WriteAttributeString("FileName", report.FileName);
                        xmlWriter.WriteAttributeString("Version", report.Version);
                        // The report binary is written as Base64 inside CDATA, and import decodes
                        // the Report node's inner text. A report whose IfmBinary is null throws
                        // here, and the catch below shows that as a message.
                        xmlWriter.WriteCData(Convert.ToBase64String(report.Entity.IfmBinary.ToArray()));
                        // The entity's binary is dropped right after it is written. After export,
                        // the passed views no longer hold report content.
                        xmlWriter.WriteEndElement(); // Report

                        // Libère la mémoire
                        report.Entity.IfmBinary = null;
                    }
                    xmlWriter.WriteEndElement(); // Reports
                    xmlWriter.WriteEndElement(); // Document
                    xmlWriter.WriteEndElement(); // Documents

                    // Close flushes the XML into the file; without it the file stays incomplete.
                    xmlWriter.Close();
                }
                catch(Exception ex)
                {
                    // Any failure shows the exception message and skips the settings update.
                    DialogBox.ShowMessage(ex.Message, MessageBoxButton.OK);
                    return;
                }
                //Maj du fichier de paramètre
                string fileDirectory = new FileInfo(exportDialog.FileName).DirectoryName;
                if(settings == null)
                {
                    settings = new PrintingSettings();
                }
                settings.LastRptxPath = fileDirectory;
                // The result of saving the folder is not reported to the caller.
                ServiceProviderHelper<ISettingsService>.Instance.SavePrinting(settings, PVContextLevel.Domain, out businessResult);
            }
        }
        #endregion
    }

    #endregion
}
