using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Common.Platform
{
    /// <summary>
    /// HTTP transport client of the platform: files are fetched from and sent to the platform's web API
    /// (ApiClientHelper.GetBaseUrl() + "transport/file"), with the access token of the signed-in user. An answer that is not
    /// a success raises an HttpException carrying the status code.
    /// </summary>
    public class HTTPTransportPlatformClient : HTTPTransportClientBase
    {
        private const string RelativePath = "transport/file";

        /// <summary>GET transport/file?{parameters}; the answer's body is the file.</summary>
        public override Stream Receive(string parameters)
        {
            using var client = new HttpClient();
            var uri = new Uri(ApiClientHelper.GetBaseUrl(), string.IsNullOrEmpty(parameters) ? RelativePath : RelativePath + "?" + parameters.TrimStart('?'));
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            AddToken(request);

            using var response = client.SendAsync(request).Result;
            EnsureSuccess(response);

            var file = new MemoryStream();
            response.Content.ReadAsStreamAsync().Result.CopyTo(file);
            file.Position = 0;
            return file;
        }

        /// <summary>POST transport/file?{parameters} of the file (multipart, under its name); the answer's body is returned.</summary>
        public override string Send(HTTPTransportParameters transportParameters, FileStream fileStream)
        {
            using var client = new HttpClient();
            string parameters = transportParameters.Parameters;
            var uri = new Uri(ApiClientHelper.GetBaseUrl(), string.IsNullOrEmpty(parameters) ? RelativePath : RelativePath + "?" + parameters.TrimStart('?'));
            using var request = new HttpRequestMessage(HttpMethod.Post, uri);
            AddToken(request);

            var content = new MultipartFormDataContent();
            content.Add(new StreamContent(fileStream), "file", transportParameters.FileName ?? Path.GetFileName(fileStream.Name));
            request.Content = content;

            using var response = client.SendAsync(request).Result;
            EnsureSuccess(response);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static void AddToken(HttpRequestMessage request)
        {
            string token = PVContextManager.ReadAccessToken();
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        private static void EnsureSuccess(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
                throw new HttpException((int)response.StatusCode, response.ReasonPhrase ?? response.StatusCode.ToString());
        }
    }
}
