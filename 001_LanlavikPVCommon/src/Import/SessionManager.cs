/*
 * Keeps import/export sessions, each backed by its own unique temporary folder, and moves files
 * between them and a transport chosen by the factory from the parameter type. The receiving
 * Execute subscribes to the transport's ReceiveData event, so the streams the transport raises are
 * written into the current session folder. Send later pushes every file of the current session, so
 * one of the Execute overloads must run first to create that session. Archive, Send and SendLog
 * reuse the transport, parameters and logging manager stored by the latest calls, and Clear
 * deletes every session folder.
 */
using Lanlavik.Data;
using Lanlavik.Data.Messaging;
using Lanlavik.Diagnostics;
using Lanlavik.IO;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Mail;
using Lanlavik.PV.Common.Task;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// Gère les différentes sessions pour les I/E
    /// </summary>
    public class SessionManager
    {
        #region Fields

        /// <summary>
        /// May be null when the constructor receives null; the TransportFactory property then
        /// substitutes a default TransportFactory.
        /// </summary>
        private ITransportFactory _transportFactory;
        /// <summary>
        /// Set by either Execute overload and reset to null by Clear; Send and Archive log through
        /// it, so they need an Execute call first.
        /// </summary>
        private TaskPVLoggingManager _loggingManager;
        /// <summary>
        /// The most recently added session; received files are written into its folder and Send
        /// reads from it.
        /// </summary>
        private Session _currentSession;

        /// <summary>
        /// Replaced by each receiving Execute and by each Send; SendLog checks its type and Archive
        /// calls it.
        /// </summary>
        private TransportBase _transport;
        /// <summary>
        /// Only the receiving Execute sets it; Archive checks its type to decide whether to
        /// archive.
        /// </summary>
        private TransportParametersBase _parameters;

        private List<Session> _sessions = new List<Session>();

        #endregion

        #region Constructors

        /// <summary>
        /// Instancie un SessionManager
        /// </summary>
        public SessionManager(ITransportFactory factory)
        {
            _transportFactory = factory;
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// factory for transport
        /// </summary>
        public ITransportFactory TransportFactory
        {
            get
            {
                if (_transportFactory == null)
                {
                    _transportFactory = new TransportFactory();
                }
                return _transportFactory;
            }
            private set
            {
                _transportFactory = value;
            }
        }

        /// <summary>
        /// The sessions
        /// </summary>
        public List<Session> Sessions
        {
            get
            {
                return _sessions;
            }
        }

        /// <summary>
        /// true if there is a general transport error
        /// </summary>
        public bool HasGeneralError { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Add one session
        /// </summary>
        private void AddSession()
        {
            // Each session gets a fresh Guid and a new unique temp folder, and becomes the current
            // session.
            var session = new Session();
            session.Id = Guid.NewGuid();
            session.FolderName = DirectoryHelper.CreateUniqueTempDirectory();

            if (_sessions == null)
            {
                _sessions = new List<Session>();
            }
            _sessions.Add(session);
            _currentSession = session;
        }

        /// <summary>
        /// Suppress a session
        /// </summary>
        public void DeleteSession(Guid sessionId)
        {
            // Throws when the id is unknown or its folder no longer exists; in that second case
            // the session also stays in the list.
            var session = _sessions.Where(s => s.Id == sessionId).FirstOrDefault();
            if (session != null && System.IO.Directory.Exists(session.FolderName))
            {
                foreach (var file in System.IO.Directory.GetFiles(session.FolderName))
                {
                    File.Delete(file);
                }
                System.IO.Directory.Delete(session.FolderName, true);
                _sessions.Remove(session);
            }
            else
            {
                throw new Exception("Session doesn't exists");
            }
        }

        /// <summary>
        /// Clear the sessions manager
        /// </summary>
        public void Clear()
        {
            // Walks backwards because DeleteSession removes entries; a forward index would skip
            // the element after each removal. An exception from DeleteSession stops the loop and
            // leaves the remaining sessions in place.
            for (int i = _sessions.Count - 1; i >= 0; i--)
            {
                DeleteSession(_sessions[i].Id);
            }
            _loggingManager = null;
        }

        /// <summary>
        /// Treats the results of Receiving I/E
        /// </summary>
        /// <param name="sender">Object which sends the event</param>
        /// <param name="e">datas gets by the transport</param>
        private void Transport_ReceiveData(object sender, ReceiveEventArgs e)
        {
            // Null data is ignored. In shared mode, three received files go into one new session.
            // In per-file mode they produce three sessions, each holding one file.
            if (e.Datas != null)
            {
                if (!e.EachFileNeedsOneSession)
                {
                    AddSession();
                }

                string destinationFileFullName;
                foreach (var item in e.Datas.Keys)
                {
                    if (e.EachFileNeedsOneSession)
                    {
                        AddSession();
                    }

                    // Only the file name of the key is kept, so two keys with the same name in
                    // different remote folders target the same local path in a shared session.
                    destinationFileFullName = Path.Combine(_currentSession.FolderName, Path.GetFileName(item));
                    e.Datas[item].ToFile(destinationFileFullName, false);
                }

                // In per-file mode with no keys no session is created above; this makes sure at
                // least one exists afterwards.
                if (Sessions.Count == 0)
                {
                    AddSession();
                }
            }
        }

        /// <summary>
        /// Fill the session with the datas incoming from the transport files
        /// </summary>
        /// <param name="loggingManager">TaskPVLoggingManager reference</param>
        public void Execute(TaskPVLoggingManager loggingManager)
        {
            // Creates an empty session without any transport, which gives Send a folder to read
            // from.
            _loggingManager = loggingManager;
            AddSession();
        }

        /// <summary>
        /// Receive the I/E
        /// </summary>
        /// <param name="parameters">parameters of the transport</param>
        /// <param name="loggingManager">TaskPVLoggingManager reference</param>
        public void Execute(TransportParametersBase parameters, TaskPVLoggingManager loggingManager)
        {
            _parameters = parameters;
            _loggingManager = loggingManager;
            // The factory throws ArgumentException for an unrecognised parameter type; a null
            // transport leaves HasGeneralError unchanged.
            _transport = this.TransportFactory.GetTransport(_parameters);

            if (_transport != null)
            {
                // The handler must be attached before Receive because the transport raises
                // ReceiveData during that call. It is detached afterwards so a later transport's
                // data is not handled through this one.
                _transport.ReceiveData += Transport_ReceiveData;
                HasGeneralError = !_transport.Receive(loggingManager);
                _transport.ReceiveData -= Transport_ReceiveData;
            }
        }

        /// <summary>
        /// Send the files from a session to a host using the configuration parameters
        /// </summary>
        /// <returns>How many files was sent</returns>
        public int Send(TransportParametersBase parameters)
        {
            // Needs a current session from Execute, otherwise reading its folder fails on null. If
            // the second of three files fails, the error is logged, HasGeneralError is set and 0
            // is returned even though one file was already sent.
            int numberOfFileSent = 0;
            _transport = this.TransportFactory.GetTransport(parameters);

            foreach (var path in PVFileHelper.GetFiles(_currentSession.FolderName, null))
            {
                // The using block closes the stream even when the loop returns early after a
                // failed send.
                using (FileStream fs = System.IO.File.Open(path, FileMode.Open))
                {
                    if (!_transport.Send(fs, _loggingManager))
                    {
                        var msg = ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.LogFileWrite");
                        _loggingManager.LogTitleConcept = _loggingManager.AddTaskPVBusinessLogging(msg, (int)TypeTrace.Technical, InfoLevelLog.Medium, Guid.Empty);
                        HasGeneralError = true;
                        return 0;
                    }

                    numberOfFileSent += 1;
                }
            }

            return numberOfFileSent;
        }

        /// <summary>
        /// Send the log by mail to the recipients.
        /// </summary>
        /// <param name="recipientLogLists">mail recipient</param>
        /// <param name="isFileMissingError">true if a missing file is an error</param>
        /// <param name="mailObject">object of the mail</param>
        public BusinessResult SendLog(Dictionary<string, string> recipientLogLists, string mailObject, bool isFileMissingError, string ieName, string pdfPath, byte[] pdfContent, string ieFileName, string textBody = "")
        {
            // The branch is chosen by comparing mailObject with resource strings. A clean report,
            // or "no file found" when a missing file is not an error, goes to the success
            // recipients; anything else goes to the error recipients. An empty BusinessResult is
            // returned when no recipient was found.
            Trace.WriteLine("Chemin du pdf côté client : " + pdfPath, TraceLevel.Debug);
            //  création d'un objet businessresult pour conserver le nombre de mails envoyés si plusieurs recipient
            var businessResult = new BusinessResult();

            string messageTitle = ieName + " - ";
            string recipientLogs = string.Empty;
            var applicationName = InformationHelper.GetApplicationName();
            // The sender address is derived from the application name, giving NoReply@<name>.com.
            var sender = new Sender { EMail = string.Format(CultureInfo.InvariantCulture, "NoReply@{0}.com", applicationName), FirstName = "Lanlavik", LastName = applicationName, Label = applicationName };
            var mailToSend = new MessageExtended(sender);
            var messageAttachmentBinary = new MessageAttachmentBinary();
            // The attachment is only filled when a pdf path is given; pdfContent is then required
            // because SHA512.ComputeHash throws on null.
            if (!string.IsNullOrEmpty(pdfPath))
            {
                messageAttachmentBinary.FileName = Path.GetFileName(pdfPath);
                messageAttachmentBinary.File = pdfContent;
                messageAttachmentBinary.Checksum = SHA512.Create().ComputeHash(pdfContent);
            }

            if (mailObject == ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.NoErrorInReport") || (mailObject == ApplicationResources.Instance.GetString("Core.Import.Message.NoFileFound") && !isFileMissingError))
            {
                // A missing key leaves the To list empty, so no mail is sent.
                if (recipientLogLists.ContainsKey("recipientLogSuccess") && recipientLogLists.TryGetValue("recipientLogSuccess", out recipientLogs))
                {
                    // The file name and pdf attachment are added only for a clean report, not for
                    // the "no file found" case.
                    if (mailObject == ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.NoErrorInReport"))
                    {
                        messageTitle = messageTitle + ieFileName + " - ";
                        if (!string.IsNullOrEmpty(pdfPath))
                        {
                            mailToSend.ExtendedAttachment.Add(messageAttachmentBinary);
                        }
                    }

                    foreach (var item in recipientLogs.Split(';').Where(item => item.IsNotNullOrEmpty()))
                    {
                        var re = new Receiver { EMail = item };
                        mailToSend.To.Add(re);
                    }
                }
            }
            else
            {
                SendMailForImportInError(recipientLogLists, mailObject, ieFileName, ref messageTitle, mailToSend, pdfPath, messageAttachmentBinary);
            }

            // HTTP transports use just the file name as title, discarding the prefix built above.
            // The others end with the current date, time and mailObject.
            if (_transport is HTTPTransport) messageTitle = ieFileName;
            else messageTitle = messageTitle + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - " + mailObject;

            mailToSend.Title = messageTitle;

            // The body repeats the title and textBody is appended directly, with no separator.
            mailToSend.ContentText = mailToSend.Title;

            if (textBody.IsNotNullOrEmpty() && messageTitle.IsNotNullOrEmpty())
                mailToSend.ContentText += textBody;


            // The mail service is only called when at least one recipient was collected.
            if (mailToSend.To != null && mailToSend.To.Any())
            {
                var r = ServiceProviderHelper<IMailService>.Instance.Send(mailToSend, mailToSend.To);
                businessResult.Merge(r);
            }
            return businessResult;
        }

        /// <summary>
        /// messageTitle is passed by reference so the file name appended here reaches the caller's
        /// title. The attachment is only added when mailObject is the "report contains errors"
        /// text.
        /// </summary>
        private static void SendMailForImportInError(Dictionary<string, string> recipientLogLists, string mailObject, string ieFileName, ref string messageTitle, MessageExtended mailToSend, string pdfPath, MessageAttachmentBinary messageAttachmentBinary)
        {
            if (recipientLogLists.ContainsKey("recipientLogError") && recipientLogLists.TryGetValue("recipientLogError", out string recipientLogs))
            {
                if (mailObject == ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ReportContainsErrors"))
                {
                    messageTitle = messageTitle + ieFileName + " - ";
                    if (!string.IsNullOrEmpty(pdfPath))
                    {
                        mailToSend.ExtendedAttachment.Add(messageAttachmentBinary);
                    }
                }

                foreach (var item in recipientLogs.Split(';').Where(item => item.IsNotNullOrEmpty()))
                {
                    var re = new Receiver { EMail = item };
                    mailToSend.To.Add(re);
                }
            }
        }

        /// <summary>
        /// Archive the file(s) in the directory
        /// </summary>
        /// <returns>true if everything is done</returns>
        public bool Archive()
        {
            // Only FTP or SFTP parameters with archiving enabled call the transport, using the
            // first session's folder rather than the current one. Every other case returns true.
            // Only FTPException is caught, logged and turned into false.
            try
            {
                var fTPTransportParameters = _parameters as FTPTransportParameters;
                if (fTPTransportParameters != null && !fTPTransportParameters.IsArchiveDisabled)
                {
                    return _transport.Archive(Sessions[0].FolderName);
                }

                var sFTPTransportParameters = _parameters as SFTPTransportParameters;
                if (sFTPTransportParameters != null && !sFTPTransportParameters.IsArchiveDisabled)
                {
                    return _transport.Archive(Sessions[0].FolderName);
                }
                else
                {
                    return true;
                }
            }
            catch (FTPException)
            {
                var msg = ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.FileArchiveImpossible");
                _loggingManager.AddTaskPVBusinessLogging(msg, (int)TypeTrace.Technical, InfoLevelLog.Medium, Guid.Empty);
                return false;
            }
        }

        #endregion
    }
}
