/*
 * Downloads matching files from a remote FTP or FTPS directory into memory, uploads files, and
 * archives transferred files as zips in a subfolder on the server. Every server operation opens
 * its own short-lived FTPSClient through ConnectFTP, after PrepareConnect has once probed whether
 * an implicit-TLS connection succeeds and recorded that in _connectMode. Receive first purges or
 * creates the archive folder, then lists the directory, filters names against the FileName mask
 * and hands the downloaded streams to OnReceiveData. The names collected in TransportedFiles
 * during Receive are what Archive later uses to pick local files to zip, upload and delete
 * remotely, so Archive relies on a prior Receive. Failures are logged through LogError and
 * reported as a false result instead of being rethrown.
 */
namespace Lanlavik.PV.Common.Import
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.RegularExpressions;
    using Lanlavik.Diagnostics;
    using Lanlavik.IO.Ionic.Zip;
    using Lanlavik.PV.Common.Task;
    using Lanlavik.Windows;

    /// <summary>
    /// Import file by FTP
    /// </summary>
    public class FTPTransport : TransportBase
    {
        /// <summary>
        /// Connection settings and remote directory; every ConnectFTP call and every remote path is
        /// built from these.
        /// </summary>
        private readonly FTPTransportParameters _parameters;
        /// <summary>
        /// File names without path, reset at the start of each Receive that finds entries and
        /// filled as each matching file is downloaded.
        /// </summary>
        private List<string> _transportedFiles;
        /// <summary>
        /// Archive subfolder under FilePath; PurgeArchive and Archive join it with backslashes
        /// rather than Path.Combine.
        /// </summary>
        private const string _archiveDirectory = "Archives_import_Geofolia";
        /// <summary>
        /// Becomes true after the first PrepareConnect, so the security probe runs at most once per
        /// instance.
        /// </summary>
        private bool _testModeSecurRealized = false;
        /// <summary>
        /// Mode given to every ConnectFTP call; set to Implicit only when the implicit probe
        /// succeeds, otherwise it keeps its previous value.
        /// </summary>
        private ESSLSupportMode _connectMode;

        /// <summary>
        /// Gets or sets the Transported files.
        /// </summary>
        public List<string> TransportedFiles
        {
            get { return _transportedFiles; }
            set { _transportedFiles = value; }
        }

        public FTPTransport(FTPTransportParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Returns true only when at least one listed file matched and downloaded; every failure
        /// path, including the explicit throws below, is logged and yields false.
        /// </summary>
        public override bool Receive(TaskPVLoggingManager loggingManager)
        {
            bool receiveStatus = false;
            try
            {
                PurgeArchive();
                Regex regex;
                // Returns every non-directory entry ordered oldest creation time first, plus the
                // regex built from the FileName mask.
                List<KeyValuePair<string, DateTime>> orderedFilesAndDates = GetFileList(out regex, _parameters);
                if (orderedFilesAndDates.Any())
                {
                    bool eachFileNeedsAnOwnSession = false;
                    Dictionary<string, Stream> datas = new Dictionary<string, Stream>();
                    TransportedFiles = new List<string>();

                    // The flag is based on the number of listed entries, not on matches: a
                    // directory with three files where only one matches still sets it to true.
                    if (orderedFilesAndDates.Count > 1)
                    {
                        eachFileNeedsAnOwnSession = true;
                    }

                    int foundFiles = 0;
                    this.LoadFile(ref receiveStatus, regex, orderedFilesAndDates, datas, ref foundFiles);

                    // Entries exist but none matched; logging a WebException whose message is
                    // "550" gives the technical error "550_550".
                    if (foundFiles == 0)
                    {
                        WebException webExceptionException = new WebException("550");
                        LogError(loggingManager, webExceptionException);
                        receiveStatus = false;
                        return receiveStatus;
                    }
                    else
                    {
                        // Streams are already rewound to position 0 and keyed by bare file name.
                        OnReceiveData(datas, eachFileNeedsAnOwnSession);
                    }
                }
                else
                {
                    // Caught by the handlers below, so the caller only sees false and the logged
                    // code.
                    throw new FTPCommandException() { ErrorCode = 550 };  //Erreur récupération éclipse, pas de fichier trouvé dans le répertoire défini avec le FTP de prod
                }
            }
            catch (FTPException exp)
            {
                LogError(loggingManager, exp);
                receiveStatus = false;
            }
            catch (NotSupportedException notSupportedExp)
            {
                LogError(loggingManager, notSupportedExp);
                return false;
            }
            catch (IOException ioExp)
            {
                LogError(loggingManager, ioExp);
                return false;
            }
            catch (SocketException socketExp)
            {
                LogError(loggingManager, socketExp);
                return false;
            }
            catch (Exception exp)
            {
                LogError(loggingManager, exp);
                return false;
            }

            return receiveStatus;
        }

        /// <summary>
        /// An entry matches either through the regex, used only when FileName contains * or ?,
        /// against the invariant-uppercased name, or by current-culture case-insensitive equality
        /// with FileName. Each match gets its own connection and is copied into a MemoryStream.
        /// receiveStatus is cleared before each download and set after it, so an exception
        /// mid-download leaves it false for Receive.
        /// </summary>
        private void LoadFile(
             ref bool receiveStatus,
             Regex regex,
             List<KeyValuePair<string, DateTime>> orderedFilesAndDates,
             Dictionary<string, Stream> datas,
             ref int noOfFoundFiles)
        {
            foreach (var fileAndDate in orderedFilesAndDates)
            {
                MemoryStream memoryStream = new MemoryStream();

                if (
                    ((_parameters.FileName.Contains("*") || _parameters.FileName.Contains("?")) &&
                    regex.IsMatch(fileAndDate.Key.ToUpperInvariant())) ||
                    fileAndDate.Key.ToUpper(CultureInfo.CurrentCulture) == _parameters.FileName.ToUpper(CultureInfo.CurrentCulture))
                {
                    receiveStatus = false;

                    noOfFoundFiles++;

                    using (FTPSClient ftpClient = new FTPSClient())
                    {
                        PrepareConnect();
                        ConnectFTP(
                                        _parameters.ServerAdress,
                                        _parameters.Port,
                                        _parameters.Login,
                                        _parameters.Password,
                                        this._connectMode,
                                        ftpClient);

                        ulong currentSize = 0;

                        using (var outStream = ftpClient.GetFile(Path.Combine(_parameters.FileTransportParameters.FilePath, fileAndDate.Key)))
                        {
                            // Copies in 1024-byte chunks until Read returns 0, which marks the end
                            // of the remote stream.
                            byte[] buffer = new byte[1024];
                            int b = 0;
                            do
                            {
                                b = outStream.Read(buffer, 0, buffer.Length);
                                if (b > 0)
                                {
                                    memoryStream.Write(buffer, 0, b);
                                    currentSize += (ulong)b;
                                }
                            }
                            while (b > 0);
                        }

                        // Rewinds so consumers of datas read from the start instead of the end.
                        memoryStream.Position = 0;
                    }

                    receiveStatus = true;
                    string fileName = Path.GetFileName(fileAndDate.Key);

                    // Keyed by the name without any directory part, matching what Archive later
                    // compares against local files.
                    datas.Add(fileName, memoryStream);
                    TransportedFiles.Add(fileName);
                }
            }
        }

        #region Méthodes privées

        /// <summary>
        /// Mask example: "exp*.csv" becomes "EXP*.CSV", is escaped to "EXP\*\.CSV" and rewritten to
        /// "^EXP.+\.CSV$"; because * maps to .+, "EXP.CSV" itself does not match, and each ? must
        /// match exactly one character. Matching times out after 100 ms.
        /// </summary>
        private List<KeyValuePair<string, DateTime>> GetFileList(out Regex regex, FTPTransportParameters parameters)
        {
            regex = new Regex("^" + Regex.Escape(parameters.FileName.ToUpperInvariant()).Replace("\\*", ".+").Replace("\\?", ".{1}") + "$", RegexOptions.None, TimeSpan.FromMilliseconds(100));

            // Côté serveur, le client demande à lire un certain répertoire, éventuellement en ajoutant un masque (must be "*" or "?" or both)
            // Malheureusement NET Framework ne renvoie pas les bonnes dates de création avec ListDirectory
            Dictionary<string, DateTime> fileAndDates = new Dictionary<string, DateTime>();
            // Directories are skipped; adding to a dictionary means a repeated name in the listing
            // throws ArgumentException.
            foreach (var file in GetListeFichier(_parameters.FileTransportParameters.FilePath).Where(item => !item.IsDirectory).ToList())
            {
                fileAndDates.Add(file.Name, file.CreationTime);
            }

            // Oldest first, so LoadFile downloads and TransportedFiles records files in creation
            // order.
            return fileAndDates.OrderBy(fileAndDate => fileAndDate.Value).ToList();
        }

        private static void ConnectFTP(
            string host,
            int port,
            string login,
            string password,
            ESSLSupportMode mode,
            FTPSClient client)
        {
            NetworkCredential networkCredential = new NetworkCredential(login, password);

            X509Certificate clientCertificate = null;

            if (port == 0)
            {
                port = 21;
            }

            host = host.Replace("ftp://", "");
            host = host.Replace("ftps://", "");
            host = host.Replace("/", "");

            client.Connect(
                    host,
                    port,
                    networkCredential,
                    mode,
                    AcceptAllCertifications,
                    clientCertificate,
                    0,
                    0,
                    0,
                    30000,
                    true,
                    EDataConnectionMode.Passive);
        }

        /// <summary>
        /// Test if it is good connection
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private static bool IsGoodConnectionFTP(string host, int port, string user, string password, ESSLSupportMode mode)
        {
            // Only these four exception types turn into false; any other exception, such as an
            // FTPCommandException from a login refusal, propagates to the caller.
            try
            {
                using (var client = new FTPSClient())
                {
                    ConnectFTP(host, port, user, password, mode, client);
                }
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (WebException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (SocketException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when SslPolicyErrors is None, so a server certificate with any chain,
        /// name or availability error is rejected.
        /// </summary>
        public static bool AcceptAllCertifications(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Log error
        /// </summary>
        /// <param name="loggingManager">Logging manager</param>
        /// <param name="ex">Exception</param>
        private static void LogError(TaskPVLoggingManager loggingManager, Exception ex)
        {
            // The business log is written on every path, but its Name is set only in the
            // IOException or WebException branch.
            TaskPVTechnicalLogging technicalLog = new TaskPVTechnicalLogging();
            TaskPVBusinessLogging businessLog = new TaskPVBusinessLogging();
            technicalLog.TechnicalLogKind = TaskPVTechnicalLogKind.Error;

            // Checked first, so an FTPCommandException logs only its numeric ErrorCode in
            // invariant culture, with no prefix or message.
            if (ex is FTPCommandException)
            {
                technicalLog.TechnicalError = (ex as FTPCommandException).ErrorCode.ToString(CultureInfo.InvariantCulture);
            }
            else
            if (ex is IOException || ex is WebException)
            {
                // IOException and WebException share the "550_" prefix followed by the exception
                // message.
                technicalLog.TechnicalError = "550_" + ex.Message;

                // Log de la trace du serveur FTP
                Trace.WriteLine("Problème de récupération de fichier du FTP", TraceLevel.Error);
                Trace.WriteLine("550_" + ex.Message, TraceLevel.Error);
                businessLog.Name = "Fichier non trouvé"; // Fichier non trouvé
            }
            else
            {
                // Every other exception type gets the "530_" prefix.
                technicalLog.TechnicalError = "530_" + ex.Message;

                // log de la trace du serveur FTP
                Trace.WriteLine("Problème de récupération de fichier du FTP", TraceLevel.Error);
                Trace.WriteLine("530_" + ex.Message, TraceLevel.Error);
            }

            loggingManager.AddTaskPVTechnicalLogging(0, technicalLog.TechnicalError, technicalLog.TechnicalLogKind);
            loggingManager.AddTaskPVBusinessLogging(businessLog.Name, 1, InfoLevelLog.Error, Guid.Empty);
        }

        #endregion Méthodes privées

        /// <summary>
        /// Closes the given stream at once and uses only its file name, so it must be a FileStream;
        /// any other stream type yields null from the cast, and the resulting exception is caught,
        /// logged and returns false. The remote name is the local file name placed under FilePath.
        /// </summary>
        public override bool Send(Stream file, TaskPVLoggingManager loggingManager)
        {
            bool sendStatus = false;
            string remoteFile;
            file.Close();

            FTPSClient ftpClient = new FTPSClient();

            try
            {
                PrepareConnect();
                ConnectFTP(
                    _parameters.ServerAdress,
                    _parameters.Port,
                    _parameters.Login,
                    _parameters.Password,
                    this._connectMode,
                    ftpClient);

                string localFile = (file as FileStream).Name;
                remoteFile = Path.Combine(_parameters.FileTransportParameters.FilePath, Path.GetFileName(localFile));

                ftpClient.PutFile(localFile, remoteFile);
                sendStatus = true;
            }
            catch (FTPException exp)
            {
                LogError(loggingManager, exp);
                sendStatus = false;
            }
            catch (NotSupportedException notSupportedExp)
            {
                LogError(loggingManager, notSupportedExp);
                sendStatus = false;
            }
            catch (IOException ioExp)
            {
                LogError(loggingManager, ioExp);
                sendStatus = false;
            }
            catch (SocketException socketExp)
            {
                LogError(loggingManager, socketExp);
                sendStatus = false;
            }
            catch (Exception exp)
            {
                LogError(loggingManager, exp);
                sendStatus = false;
            }
            finally
            {
                // Disposes the client whether the upload succeeded or threw.
                if (ftpClient != null)
                {
                    ftpClient.Dispose();
                }
            }

            return sendStatus;
        }

        /// <summary>
        /// Test the connection and identification parameters and show the result
        /// </summary>
        /// <param name="ieSettings">Importation settings for an operator</param>
        public static void TestConnection(IESettings ieSettings)
        {
            string host = ieSettings.FTPTransportParameters.ServerAdress;
            if (!String.IsNullOrWhiteSpace(host))
            {
                try
                {
                    Wait.ShowWaitStatus();
                    bool success = IsGoodConnectionFTP(host, ieSettings.FTPTransportParameters.Port, ieSettings.FTPTransportParameters.Login, ieSettings.FTPTransportParameters.Password, ESSLSupportMode.Implicit);
                    if (!success)
                    {
                        success = IsGoodConnectionFTP(host, ieSettings.FTPTransportParameters.Port, ieSettings.FTPTransportParameters.Login, ieSettings.FTPTransportParameters.Password, ESSLSupportMode.ClearText);
                    }
                    if (success)
                    {
                        DialogBox.ShowInformation("Core.Import.Message.ValidConnection");
                    }
                    else
                    {
                        DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Import.Message.InvalidConnection") + "\r" + ApplicationResources.Instance.GetString("Core.Import.Message.InvalidHost"));
                    }
                }
                catch (FTPCommandException)
                {
                    // A login refusal surfaces here because IsGoodConnectionFTP does not catch
                    // FTPCommandException.
                    DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Import.Message.InvalidConnection") + "\r" + ApplicationResources.Instance.GetString("Core.Import.Message.InvalidIdOrMdp"));
                }
                catch (ProtocolViolationException)
                {
                    DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Import.Message.InvalidConnection") + "\r" + ApplicationResources.Instance.GetString("Core.Import.Message.InvalidHost"));
                }
            }
            else
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Import.Message.InvalidConnection") + "\r" + ApplicationResources.Instance.GetString("Core.Import.Message.InvalidHost"));
            }
        }

        /// <summary>
        /// Archive files
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns></returns>
        public override bool Archive(string path)
        {
            bool status = false;
            List<string> fileArchived = new List<string>();
            List<string> fileExported = Directory.EnumerateFiles(path).ToList();

            if (fileExported != null &&
                fileExported.Any())
            {
                List<string> transferedFileExport = new List<string>();

                foreach (string file in fileExported)
                {
                    transferedFileExport.Add(Path.GetFileName(file));
                }

                foreach (string transportedFile in TransportedFiles)
                {
                    if (transferedFileExport.Contains(transportedFile))
                    {
                        fileArchived.Add(transportedFile);
                        // The zip name is the file name without extension, then the current short
                        // date with "/" replaced by "-", then the short time with ":" replaced by
                        // ".", for example "data_<date>_<time>.zip"; separators and order depend
                        // on the current culture.
                        string zipPath = Path.Combine(path, Path.GetFileNameWithoutExtension(transportedFile) + "_" + DateTime.Now.ToShortDateString().Replace("/", "-") + "_" + DateTime.Now.ToShortTimeString().Replace(":", ".") + ".zip");

                        using (ZipFile zip = new ZipFile(zipPath))
                        {
                            // The empty directory argument places the file at the root of the zip.
                            zip.AddFile(fileExported.First(sessionFile => Path.GetFileName(sessionFile) == transportedFile), "");
                            zip.Save();
                        }

                        using (FTPSClient ftpClient = new FTPSClient())
                        {
                            PrepareConnect();
                            ConnectFTP(
                                    _parameters.ServerAdress,
                                    _parameters.Port,
                                    _parameters.Login,
                                    _parameters.Password,
                                    this._connectMode,
                                    ftpClient);

                            string localFile = zipPath;
                            string remoteFile = _parameters.FileTransportParameters.FilePath + "\\" + _archiveDirectory + "\\" + Path.GetFileName(localFile);

                            ftpClient.PutFile(localFile, remoteFile, TransferCallback);
                            // The remote original is deleted only after PutFile has returned, so a
                            // failed upload leaves it in place.
                            ftpClient.DeleteFile(Path.Combine(_parameters.FileTransportParameters.FilePath, transportedFile));
                        }

                        status = true;
                    }
                }
            }
            else
            {
                status = true;  
            }

            return status;
        }

        private static void TransferCallback(FTPSClient sender, ETransferActions action, string localObjectName, string remoteObjectName, ulong fileTransmittedBytes, ulong? fileTransferSize)
        {
            switch (action)
            {
                case ETransferActions.LocalDirectoryCreated:
                    break;

                case ETransferActions.RemoteDirectoryCreated:
                    break;

                case ETransferActions.FileUploaded:
                    break;

                case ETransferActions.FileUploadingStatus:
                    break;

                case ETransferActions.FileDownloaded:
                    break;

                case ETransferActions.FileDownloadingStatus:
                    break;
            }
        }

        /// <summary>
        /// Opens a connection, lists directoryPath including subdirectories, and closes the
        /// connection before returning the list.
        /// </summary>
        public IList<DirectoryListItem> GetListeFichier(string directoryPath)
        {
            IList<DirectoryListItem> directoryItems = null;

            using (FTPSClient ftpClient = new FTPSClient())
            {
                PrepareConnect();
                ConnectFTP(
                                _parameters.ServerAdress,
                                _parameters.Port,
                                _parameters.Login,
                                _parameters.Password,
                                this._connectMode,
                                ftpClient);

                directoryItems = ftpClient.GetDirectoryList(directoryPath);
            }

            return directoryItems;
        }

        /// <summary>
        /// Looks for the archive subfolder directly under FilePath. When it exists and holds more
        /// than two entries, entries older than seven days are deleted, except the two newest. When
        /// it does not exist, it is created. Each deletion opens its own connection.
        /// </summary>
        private void PurgeArchive()
        {
            bool splitTimeStamp = false;
            string directoryPath = _parameters.FileTransportParameters.FilePath;
            foreach (var item in GetListeFichier(directoryPath).Where(item => item.IsDirectory).ToList())
            {
                // Import directory 
                if (item.Name == _archiveDirectory)
                {
                    // Get file and date
                    Dictionary<string, DateTime> fileAndDates = new Dictionary<string, DateTime>();
                    string archiveDirectoryPath = directoryPath + "\\" + item.Name;
                    foreach (var file in this.GetListeFichier(archiveDirectoryPath))
                    {
                        // Keys are full backslash-joined paths, so DeleteFile below can use them
                        // directly.
                        fileAndDates.Add(archiveDirectoryPath + "\\" + file.Name, file.CreationTime);
                    }

                    // oRDER FILES
                    List<KeyValuePair<string, DateTime>> filesOrderedByDate = fileAndDates.OrderBy(fileAndDate => fileAndDate.Value)
                                           .ToList();
                    // Holds the two newest entries, which the loop below excludes from deletion:
                    // with five entries, the two newest always stay, however old they are.
                    List<KeyValuePair<string, DateTime>> filesToDelete = filesOrderedByDate.OrderBy(file => file.Value)
                                                        .TakeLast(2)
                                                        .ToList();

                    // With two or fewer entries, nothing is deleted.
                    if (filesOrderedByDate.Count > 2)
                    {
                        // Suppression des fichiers de plus de 7 jours si ce ne sont pas les deux derniers
                        foreach (var file in filesOrderedByDate)
                        {
                            // Age is judged by creation date plus seven days compared with today,
                            // ignoring time of day.
                            if (file.Value.AddDays(7).Date.IsLessThan(DateTime.Today.Date) && !filesToDelete.Contains(file))
                            {
                                // Suppression du fichier distant
                                using (FTPSClient ftpClient = new FTPSClient())
                                {
                                    PrepareConnect();
                                    ConnectFTP(
                                                    _parameters.ServerAdress,
                                                    _parameters.Port,
                                                    _parameters.Login,
                                                    _parameters.Password,
                                                    this._connectMode,
                                                    ftpClient);
                                    try
                                    {
                                        ftpClient.DeleteFile(file.Key);
                                    }
                                    catch (FTPException)
                                    {
                                        // A failed delete only skips that entry; the using block
                                        // still disposes the client.
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    // Marks the folder as present so it is not created again; break ends the scan
                    // at the first match.
                    splitTimeStamp = true;
                    break;
                }
            }

            //// Create directory
            if (!splitTimeStamp)
            {
                using (FTPSClient ftpClient = new FTPSClient())
                {
                    PrepareConnect();
                    ConnectFTP(
                                _parameters.ServerAdress,
                                _parameters.Port,
                                _parameters.Login,
                                _parameters.Password,
                                this._connectMode,
                                ftpClient);

                    ftpClient.MakeDir(_parameters.FileTransportParameters.FilePath + "\\" + _archiveDirectory);
                }
            }
        }

        /// <summary>
        /// Runs only once per instance. A failed implicit probe triggers a clear-text probe whose
        /// result is not stored, so _connectMode changes only on implicit success.
        /// </summary>
        private void PrepareConnect()
        {
            if (!this._testModeSecurRealized)
            {
                if (!IsGoodConnectionFTP(_parameters.ServerAdress, _parameters.Port, _parameters.Login, _parameters.Password, ESSLSupportMode.Implicit))
                {
                    IsGoodConnectionFTP(_parameters.ServerAdress, _parameters.Port, _parameters.Login, _parameters.Password, ESSLSupportMode.ClearText);
                }
                else
                {
                    this._connectMode = ESSLSupportMode.Implicit;
                }

                this._testModeSecurRealized = true;
            }
        }
    }
}
