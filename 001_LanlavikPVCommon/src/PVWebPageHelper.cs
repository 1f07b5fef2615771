using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.PV.Common.PVEnvironment.Helper;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Wrapper on <see cref="WebPageHelper"/>
    /// </summary>
    /// <remarks>
    /// + This wrapper provide an interface.<br/>
    /// + This wrapper made possible to mock access to the server for test. 
    /// </remarks>
    /// <example>
    /// Use wrapper in ViewModel : 
    /// <code>
    /// public class ILoginViewModel
    /// {
    ///     //Provide a valid ViewModel by default, or a Mock by DI
    ///     public ILoginViewModel( IWebPageHelper self = null )
    ///     {
    ///         _webPageHelper = self ?? new PVWebPageHelper();
    ///     }
    ///     
    ///     //Use in some method
    ///     _webPageHelper.ShowPageExternal(Properties.Settings.Default.UrlCGUW, Properties.Settings.Default.UrlAuthentWeb, queryParam);
    /// }
    /// </code>
    /// </example>
    public class PVWebPageHelper : IWebPageHelper
    {
        private readonly IWebPageHelper _webPageHelper;
        
        public PVWebPageHelper(IWebPageHelper self = null)
        {
            // With no helper given, calls go back through this instance; an injected helper lets
            // tests catch the final page opening.
            _webPageHelper = self ?? this;
        }

        /// <summary>
        /// Shows the external page in browser where all logged user have access
        /// </summary>
        /// <param name="url">Adresse de la page</param>
        /// <param name="urlAuthent">Adresse de la page serveur d'authentification TAMIA</param>
        /// <param name="queryParams">Parametres de la requete</param>
        /// <param name="dataSetLabel">Nom de la catégorie de streaming de base</param>
        /// <param name="useHashLocationStrategy">Use the HashLocationStrategy for the URL, which prevents the web page to reload on navigation</param>
        public void ShowPageExternal(string url, string urlAuthent, Dictionary<string, string> queryParams, string dataSetLabel = null, bool useHashLocationStrategy = true)
        {
            // The flag is a shared static, so it is set only for this call and then restored; an
            // exception in ShowPageExternal would leave it changed.
            var previousUseHashLocationStrategyValue = WebPageHelper.UseHashLocationStrategy;
            WebPageHelper.UseHashLocationStrategy = useHashLocationStrategy;
            WebPageHelper.ShowPageExternal(url, urlAuthent, queryParams, dataSetLabel);
            WebPageHelper.UseHashLocationStrategy = previousUseHashLocationStrategyValue;
        }

        /// <summary>
        /// Shows the geofolia external page in browser where all logged user have access
        /// </summary>
        /// <param name="languageId">Base path language (Ex: 'es-es'). Can be null if extensionUrl is provided with language path={lang}</param>
        /// <param name="extensionUrl">Extension path URL for geofolia (start by '/' char).</param>
        /// <param name="runtimeEnvironment">Runtime environment (DEBUG/TEST/PREPROD/null)</param>
        /// <param name="queryParams">Parametres de la requete</param>
        /// <param name="useHashLocationStrategy">Use the HashLocationStrategy for the URL, which prevents the web page to reload on navigation</param>
        /// <exception cref="ArgumentNullException" />
        public void ShowPageExternal(string languageId, string extensionUrl, string runtimeEnvironment, Dictionary<string, string> queryParams, bool useHashLocationStrategy = true)
        {
            var url = GetUrl(languageId, runtimeEnvironment) + extensionUrl;
            var urlAuthent = GetAuthentUrl(runtimeEnvironment);

            // DEBUG opens the local server directly with the query string in the URL and skips the
            // authentication page, since there is no authentication URL for DEBUG.
            if (string.Equals(runtimeEnvironment, "DEBUG"))
            {
                url = AddUrlParam(url, queryParams, false);
                Process.Start(url);
            }
            else
            {
                _webPageHelper.ShowPageExternal(url, urlAuthent, queryParams, null, useHashLocationStrategy);
            }
        }

        /// <summary>
        /// Shows the external page for SIEx (Système d'information Echange) in browser
        /// </summary>
        /// <param name="extensionUrl">Extension path URL for geofolia (start by '/' char). Can be null or empty.</param>
        /// <param name="queryParams">Query params</param>
        /// <param name="useLocal">To use the local server address, only available in DEBUG</param>
        /// <param name="debugToken">Only use in DEBUG, authent token required if a queryParams is not provided.</param>
        /// <exception cref="ArgumentException" />
        public void ShowSiexPageExternal(string extensionUrl = null, Dictionary<string, string> queryParams = null, bool useLocal = false, string debugToken = null)
        {
            // The useLocal argument has no effect on the environment chosen; it only controls
            // whether a debug token is required.
            var runtimeEnvironment = GetRuntimeEnvironment(useLocal);
            var languageId = "es-es";
            var pageExtensionUrl = GetSiexUrlExtension(runtimeEnvironment, extensionUrl);

            if (queryParams == null)
            {
                // The dictionary passed in is changed by adding "token", so a caller that reuses
                // it with useLocal set gets an ArgumentException for a duplicate key.
                queryParams = new Dictionary<string, string>();
            }

            if (useLocal)
            {
                if (string.IsNullOrEmpty(debugToken))
                {
                    throw new ArgumentException("Le token de débogage doit être renseigné en mode DEBUG et si useLocal est à true.");
                }

                queryParams.Add("token", debugToken);
            }
            
            // The hash location strategy is always turned off for these pages, whatever the caller
            // would choose.
            ShowPageExternal(languageId, pageExtensionUrl, runtimeEnvironment, queryParams, false);
        }

        /// <summary>
        /// Get the extension URL from the runtime environment
        /// </summary>
        /// <param name="subPath">Sub path to add to the prefix path</param>
        /// <returns>Extension URL from the runtime environment and the sub path</returns>
        /// <exception cref="ArgumentNullException"/>
        private static string GetSiexUrlExtension(string runtimeEnvironment, string subPath = null)
        {
            var pathPrefix = string.Empty;

            // Outside DEBUG the pages sit under a sub path; for example "x" becomes
            // "/is-pv_siex/x", while in DEBUG it becomes "/x".
            if (!string.Equals(runtimeEnvironment, "DEBUG"))
            {
                pathPrefix += "/is-pv_siex";
            }

            if (!string.IsNullOrEmpty(subPath))
            {
                if (!subPath.StartsWith("/"))
                {
                    subPath = "/" + subPath;
                }
                return pathPrefix + subPath;
            }

            return pathPrefix;
        }

        /// <summary>
        /// Create a list of query params seperated by comma.
        /// </summary> 
        /// <param name="values">Values for the comma list</param>
        /// <returns>Comma list</returns>
        /// <remarks>String is default empty, if the URL param could be managed by string.join, this method may be removed</remarks>
        public static string CreateUrlListParam(IEnumerable<string> values)
        {
            // Values are joined without encoding, so a value that contains a comma cannot be told
            // apart from two values.
            return string.Join(",", values);
        }

        /// <summary>
        /// Ther parameters in de queryParams to the URL.
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="queryParams">query parameters</param>
        /// <param name="encodeParameter">For salesForce iframe, don't encode</param>
        /// <returns>URL</returns>
        public static string AddUrlParam(string url, Dictionary<string, string> queryParams, bool encodeParameter = false)
        {
            var builder = new StringBuilder();
            builder.Append(url);
            // "?" is always added, so an empty dictionary leaves "url?" and a URL that already
            // holds a query string gets a second "?".
            builder.Append("?");
            foreach (var param in queryParams)
            {
                builder.Append(param.Key);
                builder.Append("=");
                // Keys are never encoded, and values only when asked for; for example {a:"x y"}
                // gives "url?a=x+y" when encoded and "url?a=x y" when not.
                if (encodeParameter)
                {
                    builder.Append(WebUtility.UrlEncode(param.Value));
                }
                else
                {
                    builder.Append(param.Value);
                }
                builder.Append("&");
            }
            return builder.ToString().TrimEnd('&');
        }

        /// <summary>
        /// Get proper website URL depending on environment.
        /// </summary>
        /// <param name="language">Language path</param>
        /// <param name="environnement">Runtime environment (DEBUG/TEST/PREPROD/null)</param>
        public static string GetUrl(string language, string environnement)
        {
            // The match is exact and case-sensitive; null or any unknown name falls back to the
            // production address.
            switch (environnement)
            {
                case "DEBUG":
                    return "http://localhost:4200";
                case "TEST":
                    return $"https://test-portal-{language}.example";
                case "PREPROD":
                    return $"https://preprod-portal-{language}.example";
                default:
                    return $"https://portal-{language}.example";
            }
        }

        /// <summary>
        /// Gets the authent URL.
        /// </summary>
        /// <param name="environnement">Runtime environment (DEBUG/TEST/PREPROD/PROD)</param>
        public static string GetAuthentUrl(string environnement)
        {
            switch (environnement)
            {
                case "DEBUG":
                    // DEBUG has no authentication server, so callers must open DEBUG pages
                    // directly rather than through the authentication page.
                    return null;
                case "TEST":
                    return @"https://test-services.example/IS-PV";
                case "PREPROD":
                    return @"https://preprod-services.example/IS-PV";
                default:
                    return @"https://services.example/IS-PV";
            }
        }

        /// <summary>
        /// Gets the Runtime Environment.
        /// </summary>
        /// <param name="useLocal">Is the Local Runtime Environment to be used</param>
        public static string GetRuntimeEnvironment(bool useLocal)
        {
            return EnvironmentHelper.RuntimeEnvironment;
        }
    }
}
