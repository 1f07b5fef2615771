using Lanlavik.Diagnostics;
using Renci.SshNet;
using System;
using System.IO;
using System.Linq.Expressions;
using PathTypes = System.IO.Path;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// Callback delegate for FTPS operations.
    /// </summary>
    /// <param name="sender">Instance of the FTPSClient object that raised the event.</param>
    /// <param name="action">Specifies which action on an object has been performed.</param>
    /// <param name="localObjectName">Local path to a file or directory, operation target.</param>
    /// <param name="remoteObjectName">Remote path to a file, operation target.</param>
    /// <param name="fileTransmittedBytes">Number of bytes transmitted for fileobject or total bytes transmitted for directory.</param>
    /// <param name="fileTransferSize">Size (in bytes) of the file being transmitted. Zero if file is not big enough.</param>
    public delegate void FileTransferCallback(FTPSClient sender, ETransferActions action, string localObjectName, string remoteObjectName, ulong fileTransmittedBytes, ulong? fileTransferSize);

    internal delegate void FTPStreamCallback();

    /// <summary>
    /// Describes the type of an action being performed when a FTPSClient.FileTransferCallback event is raised.
    /// </summary>
    public enum ETransferActions : int
    {
        /// <summary>
        /// Local directory has been created or checked as already existing.
        /// </summary>
        LocalDirectoryCreated,
        /// <summary>
        /// Remote directory has been created or checked as already existing.
        /// </summary>
        RemoteDirectoryCreated,
        /// <summary>
        /// Local file has been uploaded to the remote machine.
        /// </summary>
        FileUploaded,
        /// <summary>
        /// Informative event - Specified amount of fileobjects have been uploaded (for signaling the upload's progress).
        /// </summary>
        FileUploadingStatus,
        /// <summary>
        /// Remote file has been downloaded to the local machine.
        /// </summary>
        FileDownloaded,
        /// <summary>
        /// Informative event - Specified amount of file objects have been downloaded (for signaling the download's progress).
        /// </summary>
        FileDownloadingStatus
    }

    /// <summary>
    /// Additionnal kind of transfer
    /// </summary>
    public enum EDataConnectionMode : int
    {
        /// <summary>
        /// Values are explicit, so they stay stable if persisted or compared as integers.
        /// </summary>
        Active = 0,
        Passive = 1
    }

    /// <summary>
    /// How you would like to match specification of local and remote files.
    /// </summary>
    public enum EPatternStyle : int
    {
        /// <summary>
        /// The paths are constructed directly using the specification.
        /// </summary>
        Verbatim,
        /// <summary>
        /// Uses wildcard pattern matching, with star '*' and question mark '?' supported as wild characters.
        /// </summary>
        Wildcard,
        /// <summary>
        /// Uses the specification as a regular expression understood by the System.Text.RegularExpressions namespace.
        /// </summary>
        Regex
    }

    /// <summary>
    /// Secure Socket Layer mode supported for the FTPS session
    /// </summary>
    [Flags]
    public enum ESSLSupportMode
    {
        /// <summary>
        /// Values combine bits: bit 1 credentials, bit 2 a required level, bit 4 control channel,
        /// bits 8 and 16 data channel, bit 32 implicit mode.
        /// </summary>
        ClearText = 0,
        CredentialsRequested = 1,
        /// <summary>
        /// Required levels include the matching requested bits, e.g. CredentialsRequired is 3.
        /// </summary>
        CredentialsRequired = 2 + CredentialsRequested,
        ControlChannelRequested = 4 + CredentialsRequested,
        ControlChannelRequired = 2 + ControlChannelRequested,
        DataChannelRequested = 8 + CredentialsRequested,
        /// <summary>
        /// DataChannelRequired is 27: 16 and 8 plus CredentialsRequired (3), so it also implies
        /// required credentials.
        /// </summary>
        DataChannelRequired = 16 + 8 + CredentialsRequired,
        ControlAndDataChannelsRequested = DataChannelRequested | ControlChannelRequested,
        /// <summary>
        /// ControlAndDataChannelsRequired is 27 | 7 = 31, the same value as All.
        /// </summary>
        ControlAndDataChannelsRequired = DataChannelRequired | ControlChannelRequired,
        All = ControlAndDataChannelsRequired,
        /// <summary>
        /// Implicit is 63: All plus the implicit-mode bit 32.
        /// </summary>
        Implicit = 32 | All
    }
}
