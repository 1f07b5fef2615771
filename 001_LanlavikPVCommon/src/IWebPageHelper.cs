/*
 * Declares how web pages are opened outside the application: one method for a URL with an
 * authentication URL and query parameters, one for extension pages with optional local and
 * debug-token switches.
 */
using Lanlavik.Diagnostics;
using Lanlavik.ServiceModel;
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    public interface IWebPageHelper
    {
        void ShowPageExternal(string url, string urlAuthent, Dictionary<string, string> queryParams, string dataSetLabel = null, bool useHashLocationStrategy = true);
        /// <param name="debugToken">for test agent only's</param>
        void ShowSiexPageExternal(string extensionUrl = null, Dictionary<string, string> queryParams = null, bool useLocal = false, string debugToken = null);

    }
}
