/*
 * Runs FTP and FTPS transfers for the import transports on a FluentFTP client. Connect configures
 * encryption, data-connection mode, timeouts and certificates, then connects, and only after that
 * stores the client in _client. Every other call reads that field through Connected, converts
 * backslashes in paths to '/', and runs inside Run. Run rethrows FluentFTP command errors as
 * FTPCommandException with the numeric reply code, and other FluentFTP errors as FTPException.
 * After Close or Dispose, operations throw FTPException until Connect succeeds again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using FluentFTP;
using FluentFTP.Exceptions;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// FTP/FTPS client of the import transports (connect with a TLS mode, list, get, put, delete, make a folder),
    /// on FluentFTP. FTP errors come out as FTPCommandException (reply code) or FTPException.
    /// </summary>
    public class FTPSClient : IDisposable
    {
        /// <summary>
        /// Null before a successful Connect and again after Close; Connected throws while it is
        /// null.
        /// </summary>
        private FtpClient _client;

        public void Connect(string hostname, int port, NetworkCredential credential, ESSLSupportMode sslSupportMode,
                            RemoteCertificateValidationCallback userValidateServerCertificate, X509Certificate x509ClientCert,
                            int sslMinKeyExchangeAlgStrength, int sslMinCipherAlgStrength, int sslMinHashAlgStrength,
                            int? timeout, bool useCtrlEndPointAddressForData, EDataConnectionMode dataConnectionMode)
        {
            var client = new FtpClient(hostname, credential, port);
            // ClearText means no encryption. Otherwise a mode whose bits include all of Implicit's
            // gives implicit TLS, and every other mode gives explicit TLS.
            client.Config.EncryptionMode = sslSupportMode == ESSLSupportMode.ClearText
                ? FtpEncryptionMode.None
                : (sslSupportMode & ESSLSupportMode.Implicit) == ESSLSupportMode.Implicit ? FtpEncryptionMode.Implicit : FtpEncryptionMode.Explicit;
            // Active maps to PORT; every other mode falls back to passive (PASV).
            client.Config.DataConnectionType = dataConnectionMode == EDataConnectionMode.Active ? FtpDataConnectionType.PORT : FtpDataConnectionType.PASV;
            if (timeout.HasValue)
            {
                // One timeout, in FluentFTP's milliseconds, covers connecting and reading on both
                // the control and the data connections; without it FluentFTP's defaults stay.
                client.Config.ConnectTimeout = timeout.Value;
                client.Config.ReadTimeout = timeout.Value;
                client.Config.DataConnectionConnectTimeout = timeout.Value;
                client.Config.DataConnectionReadTimeout = timeout.Value;
            }
            if (x509ClientCert != null)
            {
                client.Config.ClientCertificates.Add(x509ClientCert);
            }
            if (userValidateServerCertificate != null)
            {
                // Adapts FluentFTP's event to the standard callback: its return value decides
                // whether the server certificate is accepted.
                client.ValidateCertificate += (c, e) => e.Accept = userValidateServerCertificate(c, e.Certificate, e.Chain, e.PolicyErrors);
            }

            // If connecting throws, _client is not assigned, so the object keeps its previous
            // state.
            Run(client.Connect);
            _client = client;
        }

        /// <summary>Opens the remote file for reading; disposing the stream ends the transfer (FluentFTP reads the reply).</summary>
        public Stream GetFile(string remoteFileName)
        {
            return Run(() => Connected.OpenRead(ToRemote(remoteFileName)));
        }

        public void PutFile(string localFileName, string remoteFileName)
        {
            PutFile(localFileName, remoteFileName, null);
        }

        public void PutFile(string localFileName, string remoteFileName, FileTransferCallback transferCallback)
        {
            string remote = ToRemote(remoteFileName);
            // The size is read before any remote call, so a missing local file throws here; it is
            // also the total in every progress report.
            ulong size = (ulong)new FileInfo(localFileName).Length;
            // Negative transferred counts become 0 so the cast to ulong cannot wrap, for example
            // -1 to 18446744073709551615.
            System.Action<FtpProgress> progress = transferCallback == null ? null
                : p => transferCallback(this, ETransferActions.FileUploadingStatus, localFileName, remote, (ulong)Math.Max(0, p.TransferredBytes), size);
            // Overwrites an existing remote file, creates missing remote folders and skips
            // verification.
            Run(() => Connected.UploadFile(localFileName, remote, FtpRemoteExists.Overwrite, true, FtpVerify.None, progress));
            transferCallback?.Invoke(this, ETransferActions.FileUploaded, localFileName, remote, size, size);
        }

        public void DeleteFile(string remoteFileName)
        {
            Run(() => Connected.DeleteFile(ToRemote(remoteFileName)));
        }

        public void MakeDir(string remoteDirName)
        {
            Run(() => Connected.CreateDirectory(ToRemote(remoteDirName)));
        }

        public IList<DirectoryListItem> GetDirectoryList(string remoteDirName)
        {
            // An entry's CreationTime is its creation date when the server gave one (not
            // DateTime.MinValue), and its modification date otherwise.
            return Run(() => Connected.GetListing(ToRemote(remoteDirName))
                .Select(item => new DirectoryListItem
                {
                    Name = item.Name,
                    IsDirectory = item.Type == FtpObjectType.Directory,
                    CreationTime = item.Created != DateTime.MinValue ? item.Created : item.Modified
                })
                .ToList());
        }

        public void Close()
        {
            // A second call finds _client null and does nothing.
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private FtpClient Connected => _client ?? throw new FTPException("Not connected");

        /// <summary>Remote paths are given with either separator; FTP takes '/'.</summary>
        private static string ToRemote(string path) => path?.Replace('\\', '/');

        private static void Run(System.Action action)
        {
            // Wraps the void action as a function returning 0, so both overloads share one
            // translation of errors.
            Run(() => { action(); return 0; });
        }

        private static T Run<T>(Func<T> action)
        {
            try
            {
                // FtpCommandException derives from FtpException, so it is caught first to keep the
                // reply code; exceptions outside FluentFTP's FtpException pass through unchanged.
                return action();
            }
            catch (FtpCommandException ex)
            {
                // A missing or non-numeric completion code leaves code at 0; "550" gives 550.
                int.TryParse(ex.CompletionCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code);
                throw new FTPCommandException(code, ex.Message, ex);
            }
            catch (FtpException ex)
            {
                throw new FTPException(ex.Message, ex);
            }
        }
    }
}
