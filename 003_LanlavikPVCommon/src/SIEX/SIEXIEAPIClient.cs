/*
 * Calls the SIEX HTTP API for one community: it fetches a bearer token, imports farm plot data as
 * JSON, posts field-work declarations and checks the processing state of a message. Each public
 * data call first runs Authenticate, and every request, the token request included, is built by
 * ComputeRequest. ComputeRequest reads the community's authentication settings by CommunityId,
 * loads a machine certificate by friendly name into the shared Certificate property, signs
 * ManagementUnit into a data-signed header and attaches the certificate by TLS or by header.
 * TokenUrl, CommunityId and ManagementUnit must be set before a call, and only ExportCUE sets them
 * itself. Each public call disposes Certificate in its finally block and reports failures as
 * errors on a BusinessResult instead of throwing.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Lanlavik;
using Lanlavik.Data;
using System.Net.Http;

using System.IO;
using Lanlavik.Diagnostics;
using System.Xml.Serialization;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Common.SIEX
{
    public class SIEXIEAPIClient : ISIEXIEAPIClient
    {
     #region Propriétés

        /// <summary>
        /// Nom du header contenant la signature
        /// </summary>
        private const string DataSignedHeaderName = "data-signed";

        /// <summary>
        /// Chaine pour identification des erreurs remontées par SIEX
        /// </summary>
        private readonly String _errorResult = "FALLO";

        /// <summary>
        /// Url dédiée à l'import de la REA depuis SIEX
        /// </summary>
        public string ImportReaUrl { get; set; }

        /// <summary>
        /// Url dédiée à la récupération d'un token SIEX
        /// </summary>
        public string TokenUrl { get; set; }

        /// <summary>
        /// Nom de la communauté bénéficiant du certificat dématérialisation
        /// </summary>
        public string CommunityName { get; set; }

        /// <summary>
        /// Id de la communauté bénéficiant du certificat dématérialisation
        /// </summary>
        public int CommunityId { get; set; }

        /// <summary>
        /// RUMA au moment de la connexion
        /// </summary>
        public string ManagementUnit { get; set; }

        /// <summary>
        /// Url dédiée à la vérification d'état de traitement d'un message 
        /// </summary>
        public string CheckStateUrl { get; set; }

        #endregion



        #region Méthodes



        /// <summary>
        /// Vérifie l'état de traitement d'un message 
        /// </summary>
        /// <param name="trackerId">ID de la trace pour laquelle on veut l'état de traitement</param>
        /// <returns></returns>
        public BusinessResult<SiexTrackingDatas> GetInProgressSiexTrackingData(string trackerId)
        {
            var result = new BusinessResult<SiexTrackingDatas>();
            // A new token is fetched on each call; its errors are merged so they reach the caller,
            // and the method stops before any data request if it failed.
            var tokenResult = Authenticate();
            result.Merge(tokenResult);
            if (!tokenResult.IsSuccess)
            {
                return result;
            }

            // The tracker id is appended directly to CheckStateUrl with no separator, so that URL
            // must end where the id begins.
            var urlPath = CheckStateUrl + trackerId;
            try
            {
                // The request already carries the certificate and the signed header; the token is
                // added as the Authorization header next.
                var request = ComputeRequest("GET", urlPath);

                request.Headers.Add("Authorization", tokenResult.Value);

                // HttpWebRequest.GetResponse throws WebException for error status codes, so those
                // normally reach the catch block rather than the else branch.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                if (IsHttpWebResponseInSuccess(response))
                {
                    result.Value = new SiexTrackingDatas();
                    result.Value = JSONHelper.Deserialize<SiexTrackingDatas>(response.GetResponseStream());
                }
                else
                {
                    result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXTrackingResponseError");
                }
            }
            catch (Exception)
            {
                result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXTrackingResponseError");
            }
            finally
            {
                // Disposes the certificate left by the last ComputeRequest; the next request looks
                // it up again in the store.
                if (this.Certificate != null)
                {
                    this.Certificate.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// True only for 2xx codes: 204 passes, while 302 or a null response fail.
        /// </summary>
        private static bool IsHttpWebResponseInSuccess(HttpWebResponse resp)
        {
            return resp != null && (int)resp.StatusCode >= 200 && (int)resp.StatusCode < 300;
        }

        /// <summary>
        /// Récupère tous les ilots culturaux d'un RUMA depuis la REA (ImportREA)
        /// </summary>
        /// <param name="farmerId">Id de l'agriculteur sur SIEX</param>
        /// <param name="farmManagementUnitId">Id du RUMA sur SIEX</param>
        /// <returns></returns>
        public BusinessResult<string> LoadCadastralPlotsJSONFromREA(string farmerId, string farmManagementUnitId)
        {
            var result = new BusinessResult<string>();

            var tokenResult = Authenticate();
            result.Merge(tokenResult);
            if (!result.IsSuccess)
            {
                return result;
            }

            try
            {
                // For farmer 12 and unit 7, the path is ImportReaUrl followed by 12_7.
                string urlPath = ImportReaUrl + farmerId + "_" + farmManagementUnitId;
                var request = ComputeRequest("GET", urlPath);

                request.Headers.Add("Authorization", tokenResult.Value);

                var response = (HttpWebResponse)request.GetResponse();
                if (IsHttpWebResponseInSuccess(response))
                {
                    string strResult;
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        strResult = sr.ReadToEnd();

                        // The marker is matched anywhere in the raw text, so any body that holds
                        // that word takes the error path.
                        if (strResult.Contains(_errorResult))
                        {
                            var errors = JSONHelper.Deserialize<SiexImportREAResult>(strResult);

                            // Each detail becomes one error with its description; if the marker is
                            // present but no details parse, the method returns with neither a
                            // value nor an error.
                            if (errors != null && errors.SiexImportREADetailsResults != null && errors.SiexImportREADetailsResults.Count > 0)
                            {
                                foreach (var error in errors.SiexImportREADetailsResults)
                                {
                                    result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, error.Description);
                                }
                                return result;
                            }
                        }
                        else
                        {
                            // The raw JSON text is returned unparsed for the caller to read.
                            result.Value = strResult;
                        }
                    }
                }
                else
                {
                    result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXExportResponseError");
                }
            }
            catch (Exception)
            {
                result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXExportResponseError");
            }
            finally
            {
                if (this.Certificate != null)
                {
                    this.Certificate.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Permet d'envoyer une déclaration des travaux du champ au SIEX (transmission des CUEs)
        /// </summary>
        /// <param name="jsonFile"></param>
        /// <param name="communityId"></param>
        /// <param name="communityName"></param>
        /// <param name="managementUnit"></param>
        /// <param name="tokenUrl"></param>
        /// <param name="exportCueUrl"></param>
        /// <returns></returns>
        public BusinessResult<string> ExportCUE(string jsonFile, int communityId, string communityName, string managementUnit, string tokenUrl, string exportCueUrl)
        {
            // Stores the arguments on the instance because Authenticate and ComputeRequest read
            // these properties; they stay set for later calls on the same instance.
            CommunityName = communityName;
            CommunityId = communityId;
            ManagementUnit = managementUnit;
            TokenUrl = tokenUrl;

            var result = new BusinessResult<string>();

            var tokenResult = Authenticate();
            result.Merge(tokenResult);
            if (!tokenResult.IsSuccess)
            {
                return result;
            }

            try
            {
                //Url of service
                string urlPath = exportCueUrl;
                // A POST request built with the same certificate and signed header as the token
                // request.
                var request = ComputeRequest("POST", urlPath);

                request.Headers.Add("Authorization", tokenResult.Value);

                request.ContentType = "application/json";

                //Envoi du contenu
                byte[] contentInBytes = RemoveUTF8BOM(new UTF8Encoding().GetBytes(jsonFile));
                // The body is the UTF-8 bytes of jsonFile with any leading byte-order mark
                // removed; ContentLength is set to that count before the request stream is opened.
                request.ContentLength = contentInBytes.Length;
                Stream newStream = request.GetRequestStream();
                newStream.Write(contentInBytes, 0, contentInBytes.Length);
                // Closing the request stream completes the upload before GetResponse is called.
                newStream.Close();

                //Réception de la réponse
                var response = (HttpWebResponse)request.GetResponse();

                if (IsHttpWebResponseInSuccess(response))
                {
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        // The response body is returned as raw text, without the error-marker
                        // check that the import call applies.
                        result.Value = sr.ReadToEnd();
                    }
                }
                else
                {
                    Diagnostics.Trace.WriteLine("SIEXErreurEnvoieCUE", TraceLevel.Error);
                    result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXExportResponseError");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed settings read in ComputeRequest or a rejected
                // status, is logged and reported as the same export error.
                result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXExportResponseError");
                Diagnostics.Trace.WriteLine(ex.Message, TraceLevel.Error);
                Diagnostics.Trace.WriteLine(ex.StackTrace, TraceLevel.Error);
            }
            finally
            {
                if (this.Certificate != null)
                {
                    this.Certificate.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Permet de supprimmer le BOM des JSON utilisé par l'API SIEX
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] RemoveUTF8BOM(byte[] data)
        {
            // The UTF-8 preamble is the three bytes EF BB BF.
            var preamble = new UTF8Encoding(true).GetPreamble();
            // Only inputs strictly longer than the preamble are checked, so a buffer of exactly
            // the three BOM bytes comes back unchanged; 5 bytes starting with the BOM become 2.
            if (data.Length > preamble.Length)
            {
                for (int i = 0; i < preamble.Length; i ++)
                {
                    if (data[i] != preamble[i])
                    {
                        // At the first differing byte there is no BOM, and the same array instance
                        // is returned.
                        return data;
                    }
                }
                return data.Skip(3).ToArray();
            }
            return data;
        }

        private void AddDataSignedHeader(HttpWebRequest request, X509Certificate2 certificate)
        {
            // A certificate without a private key stops the request here, including the empty
            // certificate that GetCertificate returns when no name matches.
            if (!(certificate.HasPrivateKey))
            {
                throw new InvalidOperationException("Private key not found.");
            }

            // RUMA en récupérant les données depuis secteur file sinon Communité
            byte[] dataToSign = UTF8Encoding.UTF8.GetBytes(ManagementUnit);
            // Signs the UTF-8 bytes of ManagementUnit with RSA, SHA-256 and PKCS#1 v1.5 padding;
            // the key handle is disposed after use.
            using (var signer = certificate.GetRSAPrivateKey())
            {
                // Prepare the signature base64
                var dataSigned =
                    Convert.ToBase64String(signer.SignData(dataToSign, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1));

                // Add the header
                request.Headers.Add(DataSignedHeaderName, dataSigned);
            }
        }

        public HttpWebRequest ComputeRequest(string requestMethod, string url)
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.Method = requestMethod;

            // Settings are read on every request; a failed read is logged and thrown as
            // BusinessResultException, which the public callers catch.
            var authMode = new SIEXIEDataAccess().GetSiexAuthenticationSettingsByCommunityId(CommunityId);

            if (!authMode.IsSuccess)
            {
                Diagnostics.Trace.WriteLine("certificateGetSpecifFailed", TraceLevel.Error);
                throw new BusinessResultException();
            }

            // The certificate is loaded and ManagementUnit signed before the auth mode is applied,
            // so both modes carry the data-signed header.
            var certificate = GetCertificate(authMode.Value.CertificateName);

            AddDataSignedHeader(httpRequest, certificate);

            switch (authMode.Value.AuthentMode)
            {
                case (int)SIEXAuthentMode.TLS:
                    // TLS mode presents the certificate during the HTTPS handshake.
                    httpRequest.ClientCertificates = new X509CertificateCollection { certificate };
                    break;
                case (int)SIEXAuthentMode.Header:
                    // Header mode sends only the public certificate, DER-encoded and base64, under
                    // the header name taken from the settings.
                    httpRequest.Headers.Add(authMode.Value.RequestHeaderName, Convert.ToBase64String(certificate.Export(X509ContentType.Cert)));
                    break;
                default:
                    // Any other mode value throws, and the public caller reports it as an API
                    // error.
                    throw new NotImplementedException();
            }
            return httpRequest;
        }

        /// <summary>
        /// Holds the certificate from the latest GetCertificate call; the finally block of every
        /// public call disposes it.
        /// </summary>
        private X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// Récupère le certificat dématérialisation SIEX 
        /// pour accès comptabilité dans 'ID Authentification' du Store IIS du serveur 
        /// </summary>
        /// <returns></returns>
        public X509Certificate2 GetCertificate(string certificateName)
        {
            // Starts from an empty certificate, so a name that is not found returns an object with
            // no private key instead of null.
            this.Certificate = new X509Certificate2();
            bool certificateExist = false;

            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                // Opens the local machine's personal store; OpenExistingOnly keeps the store from
                // being created if it is absent.
                store.Open(OpenFlags.OpenExistingOnly);

                foreach (var cert in store.Certificates)
                {
                    // The first certificate whose friendly name matches exactly is used, and later
                    // matches are ignored.
                    if (cert.FriendlyName == certificateName)
                    {
                        certificateExist = true;
                        this.Certificate = cert; 
                        try
                        {
                            // Reading PrivateKey only tests access for the trace log; a
                            // CryptographicException here is logged and not rethrown.
                            if (this.Certificate.PrivateKey != null)
                            {
                                Diagnostics.Trace.WriteLine("CertificatSIEX _ Accès Clé privé OK", TraceLevel.Error);
                            }
                            else
                            {
                                Diagnostics.Trace.WriteLine("CertificatSIEX _ Pas d'accès Clé privé", TraceLevel.Error);
                            }
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx)
                        {
                            Diagnostics.Trace.WriteLine("CertificatSIEX _ Pas d'accès Clé privé _ Crypto Exception", TraceLevel.Error);
                            Diagnostics.Trace.WriteLine("CertificaSIEXt _ " + cryptoEx.Message, TraceLevel.Error);
                        }
                        break;
                    }
                }
            }

            if (!certificateExist)
            {
                Diagnostics.Trace.WriteLine("CertificatSIEX _ Aucun certificat trouvé", TraceLevel.Error);
            }
            return this.Certificate;
        }

        /// <summary>
        /// Permet de récupérer un Bearer token client depuis SIEX
        /// </summary>
        /// <returns></returns>
        public BusinessResult<String> Authenticate()
        {
            var result = new BusinessResult<String>();
            try
            {
                SiexTokenResponse tokenResponse = null;
                string bearerToken = "";
                // The token request also goes through ComputeRequest, so it carries the
                // certificate and the signed header.
                HttpWebRequest requestToken = ComputeRequest("GET", TokenUrl);

                var response = (HttpWebResponse)requestToken.GetResponse();
                Stream str = response.GetResponseStream();

                if (!IsHttpWebResponseInSuccess(response))
                {
                    Diagnostics.Trace.WriteLine("AuthenticateSIEXFAILED", TraceLevel.Error);
                    result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXAuthentError");
                    return result;
                }
                
                string strResult = "";
                using (var sr = new StreamReader(str))
                {
                    strResult = sr.ReadToEnd();
                }

                str.Close();

                // The body is first read as a token response that wraps a result, and if that
                // wrapper is absent it is read directly as a result; either way the token is the
                // first detail's Description, and a missing detail throws into the catch block.
                tokenResponse = JSONHelper.Deserialize<SiexTokenResponse>(strResult);
                if (tokenResponse == null || tokenResponse.Resultad == null)
                {
                        bearerToken = JSONHelper.Deserialize<Resultado>(strResult).Details[0].Description;
                }
                else  
                {
                    bearerToken = tokenResponse.Resultad.Details[0].Description;
                }

                Diagnostics.Trace.WriteLine("AuthenticateSIEXSuccess", TraceLevel.Error);

                if (StringHelper.IsNullOrEmpty(bearerToken))
                {
                    Diagnostics.Trace.WriteLine("AuthentSiex_TokenEmpty", TraceLevel.Error);
                    result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXAuthentError");
                    return result;
                }

                // Normalises the prefix: 'Bearer: abc' becomes 'Bearer abc', 'abc' becomes 'Bearer
                // abc', and text that already contains 'Bearer' is kept as is.
                if (bearerToken.Contains("Bearer:"))
                {
                    bearerToken = bearerToken.Replace("Bearer:", "Bearer");
                }
                else if (!bearerToken.Contains("Bearer"))
                {
                    bearerToken = "Bearer " + bearerToken;
                }

               // The value is the full Authorization header text that the data calls send.
               result.Value = bearerToken;
            }
            catch (Exception e)
            {
                Diagnostics.Trace.WriteLine("Problème d'authentification SIEX", TraceLevel.Error);
                Diagnostics.Trace.WriteLine(e.Message, TraceLevel.Error);
                // TargetSite names the method that threw, which locates the failing step in the
                // log.
                var method = e.TargetSite;
                if (method != null)
                {
                    Diagnostics.Trace.WriteLine(method.Name, TraceLevel.Error);
                }
                result.AddError(Lanlavik.Data.BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXAuthentError");
            }
            finally
            {
                // Disposes the certificate loaded for the token request; the following data
                // request loads it again in ComputeRequest.
                if (this.Certificate != null)
                {
                    this.Certificate.Dispose();
                }
            }
            return result;
        }



        #endregion

    }
}
