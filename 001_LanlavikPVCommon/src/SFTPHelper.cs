/*
 * Wraps SSH.NET SftpClient calls to test a connection, upload one file, download all regular files
 * of a remote folder to disk or into memory streams, and turn stored SFTP settings into connection
 * data. Each operation opens its own client from a ConnectionInfo, usually built by
 * GetConnectionInfo, and disposes it afterwards; no state is shared between calls. The connection
 * test and both uploads catch every failure, returning false or putting errors in a
 * BusinessResult, with the user text chosen by GetExceptionMessage. ReceiveFiles also catches and
 * reports failures, while ReceiveStreams and GetFileListInfo let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace Lanlavik.PV.Common
{
    public static class SFTPHelper
    {
        /// <summary>
        /// Returns true only when the client connects and can enter sFTPFilePath. A missing folder
        /// or a refused login throws, lands in the catch and yields false, with the mapped reason
        /// shown when enableDialogBox is set.
        /// </summary>
        public static bool IsConnexionWorking(ConnectionInfo cInfo, string sFTPFilePath, bool enableDialogBox)
        {
            try
            {
                Wait.ShowWaitStatus();

                using (SftpClient sftp = new SftpClient(cInfo))
                {
                    sftp.Connect();

                    // If Connect returns without throwing but IsConnected is false, control
                    // reaches the warning and then the final return false, after the using block
                    // disposes the client.
                    if (sftp.IsConnected)
                    {
                        sftp.ChangeDirectory(sFTPFilePath);
                        if (enableDialogBox)
                        {
                            Windows.DialogBox.ShowInformation("Common.Helper.SFTPHelper.ValidConnection");
                        }
                        return true;
                    }
                    if (enableDialogBox)
                    {
                        Windows.DialogBox.Warning("Common.Helper.SFTPHelper.InvalidConnection");
                    }
                }
            }
            catch (Exception ex)
            {
                if (enableDialogBox)
                {
                    // The message joins the localized invalid-connection text and the mapped
                    // exception reason with a carriage return.
                    Windows.DialogBox.Warning(ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.InvalidConnection")
                                           + "\r" + GetExceptionMessage(ex));
                }
            }
            return false;
        }

        /// <summary>
        /// Sends localFilePath under its bare file name, so "C:\out\a.csv" arrives as "a.csv" in
        /// sFTPFilePath, or in the client's starting folder when the path is blank. On success the
        /// result has no errors. On any failure it holds two: the not-uploaded error naming the
        /// file, then the reason.
        /// </summary>
        public static BusinessResult UploadFiles(ConnectionInfo cInfo, string localFilePath, string sFTPFilePath, bool enableDialogBox)
        {
            BusinessResult businessResult = new BusinessResult();

            try
            {
                using (SftpClient sftp = new SftpClient(cInfo))
                {
                    sftp.Connect();

                    if (!sftp.IsConnected)
                    {
                        // Raised so that a client that is not connected after Connect is reported
                        // through the same catch as other failures.
                        throw new ArgumentException("Connexion refusée.");
                    }

                    // on ne change le répertoire que s'il est différent de null ou vide (chemin non spécifié)
                    if (!string.IsNullOrWhiteSpace(sFTPFilePath))
                    {
                        sftp.ChangeDirectory(sFTPFilePath);
                    }

                    // FileMode.Open throws when the local file does not exist; that error is
                    // reported through the catch like a transfer error.
                    using (FileStream stream = new FileStream(localFilePath, FileMode.Open))
                    {
                        sftp.BufferSize = 4096;
                        sftp.UploadFile(stream, Path.GetFileName(localFilePath));
                    }
                }
            }
            catch (Exception ex)
            {
                businessResult.AddError(0, "Common.Helper.SFTPHelper.ErrorNoFileUploaded", new object[] { Path.GetFileName(localFilePath) });
                businessResult.AddError(0, GetExceptionMessage(ex));

                if (enableDialogBox)
                {
                    Windows.DialogBox.Warning(businessResult.GetAllViolationMessages());
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Same flow as the path overload, but uploads the caller's open stream; localFilePath only
        /// supplies the remote name and the name in the error. The stream is disposed after the
        /// upload, so the caller must not reuse it. If Connect or ChangeDirectory throws first, the
        /// using block is never reached and the stream is left open.
        /// </summary>
        public static BusinessResult UploadFiles(ConnectionInfo cInfo, FileStream stream, string localFilePath, string sFTPFilePath,
                                                 bool enableDialogBox)
        {
            BusinessResult businessResult = new BusinessResult();

            try
            {
                using (SftpClient sftp = new SftpClient(cInfo))
                {
                    sftp.Connect();

                    if (!sftp.IsConnected)
                    {
                        throw new ArgumentException("Connexion refusée.");
                    }

                    // on ne change le répertoire que s'il est différent de null ou vide (chemin non spécifié)
                    if (!string.IsNullOrWhiteSpace(sFTPFilePath))
                    {
                        sftp.ChangeDirectory(sFTPFilePath);
                    }

                    using (stream)
                    {
                        sftp.BufferSize = 4096;
                        sftp.UploadFile(stream, Path.GetFileName(localFilePath));
                    }
                }
            }
            catch (Exception ex)
            {
                businessResult.AddError(0, "Common.Helper.SFTPHelper.ErrorNoFileUploaded", new object[] { Path.GetFileName(localFilePath) });
                businessResult.AddError(0, GetExceptionMessage(ex));

                if (enableDialogBox)
                {
                    Windows.DialogBox.Warning(businessResult.GetAllViolationMessages());
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Copies every regular file of remotePath into localPath under the same name. File.Create
        /// overwrites an existing local file. Subdirectories and names starting with "." are
        /// skipped. A failure adds one ReceiveError entry carrying ex.Message, and files already
        /// written stay on disk. There is no IsConnected check here.
        /// </summary>
        public static BusinessResult ReceiveFiles(ConnectionInfo cInfo, string remotePath, string localPath)
        {
            var businessResult = new BusinessResult();
            try
            {
                using (var sftp = new SftpClient(cInfo))
                {
                    sftp.Connect();

                    // on ne change le répertoire que s'il est différent de null ou vide (chemin non spécifié)
                    if (!string.IsNullOrWhiteSpace(remotePath))
                    {
                        sftp.ChangeDirectory(remotePath);
                    }

                    // WorkingDirectory is the folder entered just above, or the client's starting
                    // folder when remotePath is blank.
                    IEnumerable<SftpFile> fileList = sftp.ListDirectory(sftp.WorkingDirectory).Cast<SftpFile>().Where(f => !f.IsDirectory && !f.Name.StartsWith("."));
                    foreach (SftpFile sFTPFile in fileList)
                    {
                        using (Stream fileStream = File.Create(Path.Combine(localPath, sFTPFile.Name)))
                        {
                            sftp.DownloadFile(sFTPFile.FullName, fileStream);
                        }
                    }

                    sftp.Disconnect();
                }
            }
            catch (Exception ex)
            {
                businessResult.AddError(0, "Common.Helper.SFTPHelper.ReceiveError", new object[] { ex.Message });
            }

            return businessResult;
        }

        /// <summary>
        /// Builds connection data that authenticates with the password only; nothing is opened
        /// here. Host, Port and Login are passed through unchanged.
        /// </summary>
        public static ConnectionInfo GetConnectionInfo(ISFTPSettings settings)
        {
            var authenticationMethods = new AuthenticationMethod[]
                                        {
                                            new PasswordAuthenticationMethod(settings.Login, settings.Password)
                                        };

            var connectioninfo = new ConnectionInfo(settings.Host, settings.Port, settings.Login, authenticationMethods);
            return connectioninfo;
        }

        /// <summary>
        /// Checks the exception type in order, first match wins: a missing remote path, a failed
        /// authentication, or a socket error coded HostNotFound each give a localized text. Any
        /// other exception gives its own Message. This includes other socket errors, such as a
        /// refused connection.
        /// </summary>
        public static string GetExceptionMessage(Exception exception)
        {
            var message = string.Empty;
            if (exception is SftpPathNotFoundException)
            {
                message = ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.PathNotFound");
            }
            else if (exception is SshAuthenticationException)
            {
                message = ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.AuthenticationException");
            }
            else if (exception is SocketException &&
                     (exception as SocketException).SocketErrorCode == SocketError.HostNotFound)
            {
                message = ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.HostNotFound");
            }
            else
            {
                message = exception.Message;
            }

            return message;
        }

        /// <summary>
        /// One name gets a dedicated message. Two to five names are listed one per line under a
        /// header, each prefixed by "  - ". More than five show only the count, so 7 names give
        /// MoreThanFiveFilesUploaded with 7. An empty list falls into the second branch because 0
        /// &lt;= 5, and shows the header alone.
        /// </summary>
        public static void ShowFilesDialogBox(List<string> filenames)
        {
            if (filenames.Count == 1)
            {
                Windows.DialogBox.ShowInformation("Common.Helper.SFTPHelper.OneFileUploaded", new object[] { filenames.First() });
            }
            else if (filenames.Count <= 5)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine(ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.FiveFilesUploaded"));
                foreach (string filename in filenames)
                {
                    stringBuilder.Append("  - ");
                    stringBuilder.AppendLine(filename);
                }
                Windows.DialogBox.ShowInformation(stringBuilder.ToString());
            }
            else if (filenames.Count > 5)
            {
                Windows.DialogBox.ShowInformation("Common.Helper.SFTPHelper.MoreThanFiveFilesUploaded", new object[] { filenames.Count });
            }
        }

        /// <summary>
        /// Uses its own short-lived connection that is closed before any download starts. The
        /// result is never null, since ToList always builds a list.
        /// </summary>
        private static IEnumerable<SftpFile> GetFileListInfo(ConnectionInfo connectionInfo, string remoteFolder)
        {
            var fileListInfo = new List<SftpFile>();
            using (var sftp = new SftpClient(connectionInfo))
            {
                sftp.Connect();

                fileListInfo = sftp.ListDirectory(remoteFolder).Cast<SftpFile>().Where(f => !f.IsDirectory && !f.Name.StartsWith(".")).ToList();
            }

            return fileListInfo;
        }

        /// <summary>
        /// Returns the selected files as in-memory streams keyed by file name, which the caller
        /// then owns. A blank uploadFileName selects every file; an empty folder or a pattern that
        /// matches nothing gives an empty dictionary. Listing and downloading use two separate
        /// connections.
        /// </summary>
        public static Dictionary<string, Stream> ReceiveStreams(ConnectionInfo connectionInfo, string remoteFolder, string uploadFileName)
        {
            var fileListInfo = GetFileListInfo(connectionInfo, remoteFolder);
            if (fileListInfo == null || !fileListInfo.Any())
                return new Dictionary<string, Stream>();

            List<SftpFile> filteredFileList;
            if (!string.IsNullOrWhiteSpace(uploadFileName))
            {
                // Wildcards become an anchored regex on upper-cased names, e.g. "INV*.CSV" becomes
                // "^INV.+\.CSV$". "*" needs at least one character. A match slower than 100 ms
                // throws RegexMatchTimeoutException.
                var regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(uploadFileName.ToUpperInvariant()).Replace("\\*", ".+").Replace("\\?", ".{1}") + "$",
                                                                     System.Text.RegularExpressions.RegexOptions.None,
                                                                     TimeSpan.FromMilliseconds(100));
                // Both the pattern and the names are upper-cased with the invariant culture, so
                // "inv*.csv" also matches "Inv01.CSV".
                filteredFileList = fileListInfo.Where(f => regex.IsMatch(f.Name.ToUpperInvariant())).ToList();
                if (filteredFileList.Count == 0)
                    return new Dictionary<string, Stream>();
            }
            else
            {
                filteredFileList = fileListInfo.ToList();
            }

            // Files are downloaded and added oldest first by last write time.
            var fileList = filteredFileList.OrderBy(f => f.LastWriteTimeUtc).ToList();

            var res = new Dictionary<string, Stream>();
            using (var sftp = new SftpClient(connectionInfo))
            {
                sftp.Connect();
                foreach (var file in fileList)
                {
                    var ms = new MemoryStream();
                    sftp.DownloadFile(file.FullName, ms);
                    // Rewinds each stream so the caller reads from the start; otherwise reads
                    // would begin at the end and return nothing.
                    ms.Position = 0;
                    res.Add(file.Name, ms);
                }
                sftp.Disconnect();
            }

            return res;
        }

        /// <summary>
        /// Reads baseParams as SFTPTransportParameters and copies it into a new instance. The host
        /// is trimmed of spaces and then of trailing slashes, so " srv01// " becomes "srv01". The
        /// password is decrypted with AESEncodingHelper. RemotePath comes from the nested
        /// FileTransportParameters and stays null when that part is null.
        /// </summary>
        public static SFTPTransportParameters BuildSftpParameters(TransportParametersBase baseParams)
        {
            var sftpParams = baseParams as SFTPTransportParameters;
            var res = new SFTPTransportParameters
                      {
                          Host = sftpParams.Host?.Trim().TrimEnd('/'),
                          Port = sftpParams.Port,
                          Login = sftpParams.Login,
                          Password = new AESEncodingHelper().DecryptString(sftpParams.Password),
                          RemotePath = sftpParams.FileTransportParameters?.FilePath
                      };

            return res;
        }
    }
}
