/*
 * Imports and exports files over SFTP with SSH.NET, building connection data from the stored
 * SFTPTransportParameters through SFTPHelper on every call. Send uploads a local FileStream to the
 * configured remote path. Receive downloads the matching remote files and passes them to
 * OnReceiveData. Archive zips local files, uploads the zips to an archive folder under the remote
 * path and deletes the remote originals. Send and Receive report failures through LogException and
 * return false, Archive returns false without logging, and TestConnection shows its outcome in
 * dialog boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Task;
using Lanlavik.Windows;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    ///  Transport des fichiers par SFTP
    /// </summary>
    public class SFTPTransport : TransportBase
    {
        private readonly SFTPTransportParameters _parameters;
        /// <summary>
        /// Name of the archive subfolder that Archive creates under the remote path.
        /// </summary>
        private const string _archiveDirectory = "Archives_import_Geofolia"; 

        public SFTPTransport(SFTPTransportParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Envoi des données au serveur destination
        /// </summary>
        /// <param name="file">Un stream</param>
        /// <param name="loggingManager">le Logger</param>
        /// <returns></returns>
        public override bool Send(Stream file, TaskPVLoggingManager loggingManager)
        {
            try
            {
                ConnectionInfo info = SFTPHelper.GetConnectionInfo(SFTPHelper.BuildSftpParameters(_parameters));
                // A stream that is not a file stream throws here and is caught below, so it ends
                // as a logged failure and a false result rather than an exception for the caller.
                if (!(file is FileStream fileStream))
                {
                    throw new InvalidOperationException("Le Stream fourni n'est pas un FileStream.");
                }
                // The local path for the upload comes from the stream's file name, while the
                // destination is the FilePath of the file transport parameters.
                string localFilePath = fileStream.Name;
                string remoteFilePath = _parameters.FileTransportParameters.FilePath;

                BusinessResult br = SFTPHelper.UploadFiles(info, fileStream, localFilePath, remoteFilePath, false);
                if (!br.IsSuccess)
                {
                    // A failed upload is logged as an exception built from all violation messages,
                    // which LogException files under the generic technical code.
                    LogException(new Exception(br.GetAllViolationMessages()), loggingManager);
                }

                return br.IsSuccess;
            }
            catch (Exception e)
            {
                LogException(e, loggingManager);
                return false;
            }
        }

        /// <summary>
        /// Reception des données
        /// </summary>
        /// <param name="loggingManager"></param>
        public override bool Receive(TaskPVLoggingManager loggingManager)
        {
            try
            {
                // Construire les paramètres SFTP
                SFTPTransportParameters parameters = SFTPHelper.BuildSftpParameters(_parameters);

                // Utiliser SFTPHelper pour télécharger les fichiers
                Dictionary<string, Stream> streamDictionary = SFTPHelper.ReceiveStreams(SFTPHelper.GetConnectionInfo(parameters), parameters.RemotePath, _parameters.FileName);
                // Null and empty results are both treated as "no file found" and logged; nothing
                // is passed to OnReceiveData.
                if (streamDictionary == null || streamDictionary.Count == 0)
                {
                    LogException(new Exception("Aucun fichier trouvé"), loggingManager);
                    return false;
                }

                // Tells OnReceiveData whether more than one file arrived: two matches give true, a
                // single match gives false.
                bool hasMultipleFiles = streamDictionary.Count > 1;
                OnReceiveData(streamDictionary, hasMultipleFiles);

                return true;
            }
            catch (Exception ex)
            {
                LogException(ex, loggingManager);
                return false;
            }
        }

        /// <summary>
        /// Archive les fichiers dans un répertoire distant
        /// </summary>
        /// <param name="path">Le chemin où archivé les fichiers</param>
        public override bool Archive(string path)
        {
            try
            {
                // Valider et construire les paramètres SFTP
                SFTPTransportParameters parameters = SFTPHelper.BuildSftpParameters(_parameters);

                // Connexion SFTP
                ConnectionInfo connectionInfo = SFTPHelper.GetConnectionInfo(parameters);

                // Répertoire distant pour archivage
                string archiveDirectory = Path.Combine(parameters.RemotePath, _archiveDirectory).Replace("\\", "/");

                // One connection serves the whole loop. The directory check, every upload and
                // every delete reuse it, and it is disposed when the block exits.
                using (var sftp = new SftpClient(connectionInfo))
                {
                    sftp.Connect();

                    // S'assurer que le répertoire d'archive existe
                    if (!sftp.Exists(archiveDirectory))
                    {
                        sftp.CreateDirectory(archiveDirectory);
                    }

                    // Récupérer tous les fichiers du répertoire fourni
                    string[] files = Directory.GetFiles(path);

                    // Each file in the local folder is handled on its own: it is zipped, the zip
                    // is uploaded to the archive folder, and then the remote file of the same name
                    // is deleted from RemotePath. The file list is read before the loop, so zips
                    // written into the same folder are not picked up again.
                    foreach (var file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        // Nommer le fichier ZIP avec le timestamp
                        string zipFileName = $"{Path.GetFileNameWithoutExtension(fileName)}_{DateTime.Now:yyyy-MM-dd_HH.mm}.zip";
                        // For example, report.csv processed at 14:05 becomes
                        // report_yyyy-MM-dd_14.05.zip, written beside the source; FileMode.Create
                        // overwrites a zip of the same name made in the same minute.
                        string zipFilePath = Path.Combine(path, zipFileName);

                        // Créer l'archive ZIP
                        using (var zipFileStream = new FileStream(zipFilePath, FileMode.Create))
                        using (var archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
                        {
                            // Ajouter le fichier dans l'archive
                            ZipArchiveEntry entry = archive.CreateEntryFromFile(file, Path.GetFileName(file));
                        }

                        // Envoyer le fichier ZIP sur le serveur SFTP
                        using (var fileStream = File.OpenRead(zipFilePath))
                        {
                            // Path.Combine uses backslashes on Windows, so separators are switched
                            // to forward slashes for the SFTP path.
                            string remoteFilePath = Path.Combine(archiveDirectory, Path.GetFileName(zipFilePath)).Replace("\\", "/");
                            sftp.UploadFile(fileStream, remoteFilePath);
                        }

                        // Supprimer le fichier source sur le serveur distant
                        var sourceFilePath = Path.Combine(parameters.RemotePath, fileName).Replace("\\", "/");
                        // The remote file is deleted only if it exists, so a local file with no
                        // remote twin is still archived without error.
                        if (sftp.Exists(sourceFilePath))
                        {
                            sftp.DeleteFile(sourceFilePath);
                        }
                    }

                    return true;
                }
            }
            catch
            {
                // Any failure in building parameters, connecting, zipping, uploading or deleting
                // ends here with false and no log entry; files handled before the failure stay
                // archived.
                return false;
            }
        }


        #region " Class methods "

        /// <summary>
        /// Test la connection pour le serveur SFTP
        /// </summary>
        /// <param name="ieSettings">Les données pour la connexion</param>
        public static void TestConnection(IESettings ieSettings)
        {
            try
            {
                // Builds the parameters from the settings passed in rather than from a transport
                // instance, which is why this method can be static.
                SFTPTransportParameters parameters = SFTPHelper.BuildSftpParameters(ieSettings.SFTPTransportParameters);
                // When IsConnexionWorking returns false, the plain invalid-connection warning is
                // shown; thrown exceptions instead get a cause appended in the handlers below.
                if (SFTPHelper.IsConnexionWorking(SFTPHelper.GetConnectionInfo(parameters), parameters.RemotePath, false))
                {
                    DialogBox.ShowInformation("Core.Import.Message.ValidConnection");
                }
                else
                {
                    DialogBox.Warning("Common.Helper.SFTPHelper.InvalidConnection");
                }
            }

            catch (SshAuthenticationException)
            {
                // Each specific SSH or socket exception appends a localized cause after a carriage
                // return, and the final Exception handler appends the raw message. The specific
                // handlers are listed before the general one, as C# requires.
                DialogBox.Warning(ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.InvalidConnection") + "\r" +
                                    ApplicationResources.Instance.GetString("Core.Import.Message.InvalidIdOrMdp"));
            }
            catch (SshConnectionException)
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.InvalidConnection") + "\r" +
                                    ApplicationResources.Instance.GetString("Core.Import.Message.InvalidHost"));
            }
            catch (SocketException)
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.InvalidConnection") + "\r" +
                                  ApplicationResources.Instance.GetString("Core.Import.Message.NetworkError"));
            }
            catch (Exception e)
            {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Common.Helper.SFTPHelper.InvalidConnection") +
                                  "\r" + e.Message);
            }

        }

        public static void LogException(Exception e, TaskPVLoggingManager loggingManager)
        {
            // Retrieve the Exception Message
            string message = SFTPHelper.GetExceptionMessage(e);

            // Specify Technical and Business Logging Message according to the Exception
            string technicalMessage;
            // Cases are tried in order. A SocketException maps to HostNotFound only for that error
            // code; any other socket error falls to the default, where a message such as "Timeout"
            // gives "SFTP_Generic_Timeout".
            switch (e)
            {
                case SftpPathNotFoundException _:
                    technicalMessage = "SFTP_PathNotFound";
                    break;
                case SshAuthenticationException _:
                    technicalMessage = "SFTP_AuthenticationException";
                    break;
                case SocketException ex when ex.SocketErrorCode == SocketError.HostNotFound:
                    technicalMessage = "SFTP_HostNotFound";
                    break;
                default:
                    technicalMessage = "SFTP_Generic_" + e.Message;
                    break;
            };

            // Create the Technical Logging Object
            var technicalLogging = new TaskPVTechnicalLogging
            {
                TechnicalLogKind = TaskPVTechnicalLogKind.Default,
                TechnicalError = technicalMessage
            };

            // Log the Technical Error
            loggingManager.AddTaskPVTechnicalLogging(0, technicalLogging.TechnicalError, technicalLogging.TechnicalLogKind);

            // Log the Business Error
            if (!string.IsNullOrEmpty(message))
            {
                // The business entry is written only when SFTPHelper produced a non-empty message,
                // while the technical entry above is always written.
                var businessLogging = new TaskPVBusinessLogging
                {
                    Name = message
                };
                loggingManager.AddTaskPVBusinessLogging(businessLogging.Name, (int)TaskPVBusinessLoggingKind.Function, InfoLevelLog.Error, Guid.Empty);
            }
        }

        #endregion
    }
}
