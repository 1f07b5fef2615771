/*
 * Queries an external lease service for the contracts that cover a set of cadastral numbers and
 * keeps the parsed contracts. The caller fills CadastralNumbers and ClientId and then calls
 * Execute. Execute builds the URL through BuildArendasHttpRequest and sends a blocking GET. On a
 * success status it deserializes the JSON array into Result, and HasError reports either a
 * transport failure or a non-success status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Lanlavik.PV.Common;
using Newtonsoft.Json;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot.Arendas
{
    // Note: The consumer is based on the GET response by Arendas with <HttpRequest>?codAutentificare=#&cadastralNumber=#&cadastralNumber=#
    // The expected response in json format is:
    //  [
    //    {
    //        "contractNumber": "string",
    //        "cadastralNumber": [
    //            "string"
    //        ],
    //        "url": "string"
    //    }
    // ]

    public sealed class ArendasContractData
    {
        /// <summary>
        /// Maps one contract from the JSON array, and CadastralNumber holds every cadastral number
        /// that contract covers.
        /// </summary>
        [JsonProperty(PropertyName = "contractNumber")]
        public string ContractNumber { get; set; }

        [JsonProperty(PropertyName = "cadastralNumber")]
        public List<string> CadastralNumber { get; set; }
        
        [JsonProperty(PropertyName = "url")]
        public string ContractUrl { get; set; }
    }

    public sealed class ArendasContractDataConsumer : IArendasContractDataConsumer
    {
        /// <summary>
        /// Each entry becomes its own cadastralNumber query parameter, and the list must hold at
        /// least one item before Execute is called.
        /// </summary>
        public List<string> CadastralNumbers { get; } = new List<string>();
        public string ClientId { get; set; }

        public List<ArendasContractData> Result { get; } = new List<ArendasContractData>();

        public bool HasError { get; set; } = false;

        /// <summary>
        /// Throws before any request is sent if either input is missing. Example: ClientId "abc"
        /// with numbers "1" and "2" yields
        /// ...?codAutentificare=abc&amp;cadastralNumber=1&amp;cadastralNumber=2, with the values
        /// appended exactly as given.
        /// </summary>
        public string BuildArendasHttpRequest()
        {
            if (CadastralNumbers.Count == 0)
            {
                throw new InvalidOperationException("CadastralNumbers shouldn't be empty.");
            }

            if (String.IsNullOrEmpty(ClientId))
            {
                throw new InvalidOperationException("ClientId should be set.");
            }

            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "https://leases.example/api?codAutentificare={0}", ClientId);
            foreach (string cadastralNumber in CadastralNumbers)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "&cadastralNumber={0}", cadastralNumber);
            }

            return sb.ToString();
        }

        public void Execute()
        {
            // Resets state so that a repeated Execute never mixes results or error flags from an
            // earlier call.
            HasError = false;
            Result.Clear();

            string arendasHttpRequestString = BuildArendasHttpRequest();
            using (var httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> getHttpResponseMessageTask = null;
                try
                {
                    getHttpResponseMessageTask = httpClient.GetAsync(arendasHttpRequestString);
                    // Blocks the calling thread until the response arrives, and the task is read
                    // again below only when no HttpRequestException was caught.
                    getHttpResponseMessageTask.GetAwaiter().GetResult();
                }
                catch (HttpRequestException)
                {
                    // Only HttpRequestException marks an error here; other exceptions propagate
                    // to the caller.
                    HasError = true;
                }

                if (!HasError)
                {
                    var httpResponseMessage = getHttpResponseMessageTask.Result;
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        Task<Stream> readHttpResponseMessageTask = httpResponseMessage.Content.ReadAsStreamAsync();
                        readHttpResponseMessageTask.Wait();

                        Stream httpResponseMessageStream = readHttpResponseMessageTask.Result;
                        // Rewinds the content stream so that deserialization starts at its first
                        // byte.
                        httpResponseMessageStream.Position = 0;
                        Result.AddRange(JSONHelper.Deserialize<List<ArendasContractData>>(httpResponseMessageStream));
                    }
                    else
                    {
                        // A non-success status leaves Result empty, because it was cleared at the
                        // start.
                        HasError = true;
                    }
                }
            }
        }
    }
}
