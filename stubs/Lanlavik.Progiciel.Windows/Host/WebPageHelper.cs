// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Host.WebPageHelper: opens a web page of the
// product in the user's browser, with its query parameters (after "#/" when the page uses hash routing) and the
// address of the sign-in service and data set.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace Lanlavik.Progiciel.Windows.Host
{
    public static class WebPageHelper
    {
        /// <summary>True when the page routes with "#/" (the query then follows the hash).</summary>
        public static bool UseHashLocationStrategy { get; set; } = true;

        public static void ShowPageExternal(string url, string urlAuthent, Dictionary<string, string> queryParams, string dataSetLabel)
        {
            var parameters = new Dictionary<string, string>(queryParams ?? new Dictionary<string, string>());
            if (!string.IsNullOrEmpty(urlAuthent))
                parameters["urlAuth"] = urlAuthent;
            if (!string.IsNullOrEmpty(dataSetLabel))
                parameters["dataSetLabel"] = dataSetLabel;

            string query = string.Join("&", parameters.Select(p => p.Key + "=" + WebUtility.UrlEncode(p.Value)));
            string address = url + (UseHashLocationStrategy ? "/#/" : string.Empty) + (query.Length > 0 ? "?" + query : string.Empty);
            Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
        }
    }
}
