/*
 * Opens the file at the configured path as a read-only stream, together with any sibling .shx,
 * .dbf and .prj files when it is a .shp, and passes the streams, keyed by file name, to the base
 * class's OnReceiveData. Send copies an incoming file stream into the directory of the configured
 * path. Receive failures are logged through the logging manager as one parent error entry with
 * child entries, and the method returns false. Archive does no work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Lanlavik.IO;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Task;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// FileTransport is a file communication mean.
    /// </summary>
    public class FileTransport : TransportBase
    {
        #region Fields

        /// <summary>
        /// _parameters
        /// </summary>        
        private readonly FileTransportParameters _parameters;

        /// <summary>
        /// HRESULT fide la constante ERROR_SHARING_VIOLATION 
        /// </summary>
        private const int _fileUsing = -2147024864;

        /// <summary>
        /// HRESULT fide la constante  ERROR_DISK_FULL  
        /// </summary>
        private const int _diskSpace = -2147024784;

        #endregion Fields.
        #region Methods.

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransport"/> class.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public FileTransport(FileTransportParameters parameters)
        {
            // The same parameters object is shared with callers, and Send may write a default
            // FilePath back into it, which later calls then see.
            this._parameters = parameters;
        }

        /// <summary>
        /// Receives this instance.
        /// </summary>
        /// <param name="loggingManager">The loggingManager.</param>
        /// <returns></returns>
        public override bool Receive(TaskPVLoggingManager loggingManager)
        {
            // Keys are FileStream.Name, which holds the full path, so each companion file gets its
            // own entry. A repeated key would throw from Add and end in the catch block below.
            Dictionary<string, Stream> dicFilesStream = new Dictionary<string, Stream>();

            try
            {
                if (File.Exists(_parameters.FilePath))
                {
                    // FileShare.Read lets other readers open the file, but the open fails if
                    // another process holds it for writing, which leads to the catch block below.
                    FileStream currentFile = new FileStream(_parameters.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    dicFilesStream.Add(currentFile.Name, currentFile);

                    // On vérifie si c'est un shape
                    if (string.Equals(Path.GetExtension(_parameters.FilePath).ToUpperInvariant(), ".SHP", StringComparison.Ordinal))
                    {
                        // The test above compares the extension in upper case, but Replace uses
                        // the extension exactly as written, so it still matches the path, e.g.
                        // "C:\data\roads.SHP" gives "C:\data\roads".
                        String shpFile = Path.GetFullPath(_parameters.FilePath).Replace(Path.GetExtension(_parameters.FilePath), "");

                        // On récupère les autres fichiers composants le shape
                        if (File.Exists(shpFile + ".shx"))
                        {
                            currentFile = new FileStream(shpFile + ".shx", FileMode.Open, FileAccess.Read, FileShare.Read);
                            dicFilesStream.Add(currentFile.Name, currentFile);
                        }

                        if (File.Exists(shpFile + ".dbf"))
                        {
                            currentFile = new FileStream(shpFile + ".dbf", FileMode.Open, FileAccess.Read, FileShare.Read);
                            dicFilesStream.Add(currentFile.Name, currentFile);
                        }

                        if (File.Exists(shpFile + ".prj"))
                        {
                            currentFile = new FileStream(shpFile + ".prj", FileMode.Open, FileAccess.Read, FileShare.Read);
                            dicFilesStream.Add(currentFile.Name, currentFile);
                        }
                    }

                    // The main file was added just above, so the count is always at least one
                    // here.
                    if (dicFilesStream.Count > 0)
                    {
                        base.OnReceiveData(dicFilesStream, false);
                    }
                }
                else
                {
                    string message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogGeneral");
                    // The returned ID becomes the parent of the following entries, so the report
                    // nests the two detail lines under this error entry.
                    Guid parentID = loggingManager.AddTaskPVBusinessLogging(message, 1, InfoLevelLog.Error, Guid.Empty);
                    message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogCopyFile");
                    loggingManager.AddTaskPVBusinessLogging(message, 2, InfoLevelLog.Comment, parentID);
                    message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogFileNotExist");
                    loggingManager.AddTaskPVBusinessLogging(message, 1, InfoLevelLog.Warning, parentID);
                    return false;
                }
            }
            catch (Exception exception)
            {
                string message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogGeneral");
                Guid parentId = loggingManager.AddTaskPVBusinessLogging(message, 1, InfoLevelLog.Error, Guid.Empty);
                message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogCopyFile");
                loggingManager.AddTaskPVBusinessLogging(message, 2, InfoLevelLog.Comment, parentId);
                // Maps the caught exception to an HRESULT so it can be compared with the
                // _fileUsing and _diskSpace constants. Any other value falls through to the
                // generic message.
                int hR = Marshal.GetHRForException(exception);
                switch (hR)
                {
                    case _fileUsing:
                        message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogFileUsing");
                        loggingManager.AddTaskPVBusinessLogging(message, 2, InfoLevelLog.Warning, parentId);
                        break;
                    case _diskSpace:
                        message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogSpaceDisk");
                        loggingManager.AddTaskPVBusinessLogging(message, 3, InfoLevelLog.Warning, parentId);
                        break;
                    default:
                        message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogUnkownError");
                        loggingManager.AddTaskPVBusinessLogging(message, 4, InfoLevelLog.Warning, parentId);
                        break;
                }

                // Every exception ends here, including one thrown from OnReceiveData, so false
                // covers both open and processing failures.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the specified source.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="loggingManager">The loggingManager.</param>
        /// <returns></returns>
        public override bool Send(System.IO.Stream file, TaskPVLoggingManager loggingManager)
        {
            // With no path set, the target becomes the user's Personal folder plus FileName, e.g.
            // "report.csv" gives "<Personal>\report.csv". This value is stored in the shared
            // parameters.
            if (this._parameters.FilePath == null)
            {
                this._parameters.FilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\" + ((TransportParametersBase)this._parameters).FileName;
            }

            // Only the directory of FilePath is used. The written file takes the name of the
            // incoming stream instead.
            string folderPath = Path.GetDirectoryName(this._parameters.FilePath);

            // on envoi le fichier dans le répertoire spécifié
            if (Directory.Exists(folderPath))
            {
                // The file argument must be a FileStream, since its Name supplies the target file
                // name.
                string filePath = Path.Combine(folderPath, Path.GetFileName((file as FileStream).Name));
                try
                {
                    // FileMode.Create overwrites any existing file of the same name, and
                    // FileShare.None keeps other processes out while the copy runs.
                    using (FileStream newFile = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        StreamHelper.CopyStream(file, newFile);
                    }

                    return true;
                }
                catch
                {
                    // Removes the partly written file. IO and access errors during the delete are
                    // swallowed so that the caller still gets false.
                    try { File.Delete(filePath); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                    return false;
                }
            }

            // A missing directory yields false without logging, and the directory is not created.
            return false;
        }

        /// <summary>
        /// Archives the specified file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public override bool Archive(string path)
        {
            // Reports success without reading or moving anything at path.
            return true;
        }
        #endregion Methods
    }
}
