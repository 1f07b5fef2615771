using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Mileos.Entities;

namespace Lanlavik.PV.Engine.Mileos
{
    /// <summary>
    /// Helper for PV Engine Mileos module.
    /// </summary>
    public static class MileosHelper
    {
        /// <summary>
        /// Mileos country.
        /// </summary>
        public static readonly string Country = "FRA";
        public static readonly string CountryCode = "fr";
        /// <summary>
        /// Mileos phone number max length.
        /// </summary>
        public static readonly int MaxPhoneNumberLenght = 20;
        /// <summary>
        /// Stays null until InitContract runs, so Contract returns null before the first plot load.
        /// </summary>
        private static string _contract;

        /// <summary>
        /// Mileos contract.
        /// </summary>
        public static string Contract
        {
            get
            {
                return _contract;
            }
        }

        /// <summary>
        /// Initializes the contract according to the environment.
        /// </summary>
        internal static void InitContract(bool isProdEnvironment)
        {
            var contract = "LANLAVIK";
            if (!isProdEnvironment)
            {
                contract += "_TEST";
            }

            // The contract keeps a "{0}" placeholder so callers can format a suffix into it; the
            // test environment adds "_TEST" before that placeholder.
            contract += "{0}";

            _contract = contract;
        }

        /// <summary>
        /// Format date for Mileos format.
        /// </summary>
        /// <param name="date">Date.</param>
        /// <returns>Formated date.</returns>
        public static string FormatMileosDate(DateTime? date)
        {
            // Null dates stay null rather than turning into an empty string.
            if (date == null)
            {
                return null;
            }

            // The format has no time part, so two values on the same day give the same string.
            return date.Value.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Format plot code for Mileos format.
        /// </summary>
        /// <param name="plotId">PV plot ID.</param>
        /// <returns>Formated plot code.</returns>
        public static string FormatPlotCode(Guid plotId)
        {
            // "D" gives the hyphenated 36-character form, and upper-casing keeps the same plot on
            // one code whatever the culture.
            return plotId.ToString("D").ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format farmer code for Mileos format.
        /// </summary>
        /// <param name="nationalIdentification">National indentification of the farm structure.</param>
        /// <param name="farmName">Farm name.</param>
        /// <returns>Formated farm code.</returns>
        public static string FormatFarmerCode(string nationalIdentification, string farmName)
        {
            // With no national identification, the code is just the farm name, so the " - "
            // separator never appears without a left part.
            if (string.IsNullOrEmpty(nationalIdentification))
            {
                return farmName;
            }

            return nationalIdentification + " - " + farmName;
        }

        /// <summary>
        /// The 1st january of the year.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <returns>The date corresponding to 1st jan of the year.</returns>
        public static DateTime BeginDateForPlotAdvisor(int year)
        {
            return new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// The 31th december of the year.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <returns>The date corresponding to 31th dec of the year.</returns>
        public static DateTime EndDateForPlotAdvisor(int year)
        {
            // Midnight at the start of 31 December, not its end, so times later that day fall
            // after this bound.
            return new DateTime(year, 12, 31, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Builds the api error.
        /// </summary>
        /// <param name="response">Http response message.</param>
        /// <returns>Error message.</returns>
        public static string BuildApiError(HttpResponseMessage /*!*/ response)
        {
            string apiEroor = string.Empty;
            // This blocks on the async read of the body. Null or empty messages yield an empty
            // string, never null.
            var result = JSONHelper.Deserialize<MileosErrors>(response.Content.ReadAsStreamAsync().Result);
            if (result != null && EnumerableHelper.IsNotNullOrEmpty(result.Messages))
            {
                var sb = new StringBuilder();
                foreach (var message in result.Messages)
                {
                    // Each message is written on its own line as "Type - Code - Description".
                    sb.AppendLine($"Type:{message.Type} - Code:{message.Code} - Description:{message.Description}");
                }

                apiEroor = sb.ToString();
            }

            return apiEroor;
        }

        /// <summary>
        /// Adds the trace with the exception error.
        /// </summary>
        /// <param name="errorCode">Event error code.</param>
        /// <param name="exception">The exception.</param>
        public static void AddTraceError(string errorCode, Exception exception)
        {
            AddTraceError(errorCode, exception, error: null);
        }

        /// <summary>
        /// Adds the trace with the exception error.
        /// </summary>
        /// <param name="errorCode">Event error code.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="error">The error message.</param>
        public static void AddTraceError(string errorCode, Exception exception, string error)
        {
            AddTraceError(errorCode, exception, null, error);
        }

        /// <summary>
        /// Adds the trace with the exception error.
        /// </summary>
        /// <param name="errorCode">Event error code.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="mileosPlotId">Mileos plot ID (if any).</param>
        /// <param name="error">The error message.</param>
        public static void AddTraceError(string errorCode, Exception exception, int? mileosPlotId, string error = null)
        {
            TraceEventParameters parameters = new TraceEventParameters();
            // The exception must not be null, because its Message and StackTrace are read
            // directly.
            parameters.SetProperty("Message", exception.Message);
            parameters.SetProperty("StackTrace", exception.StackTrace);

            if (mileosPlotId != null)
            {
                parameters.SetProperty("MileosPlotId", mileosPlotId.ToString());
            }

            if (!string.IsNullOrEmpty(error))
            {
                parameters.SetProperty("Details", error);
            }

            Trace.TrackEvent(errorCode, parameters);
        }

        /// <summary>
        /// Adds the trace for mileos result connection probled with the error.
        /// </summary>
        /// <param name="errorCode">the event error code.</param>
        /// <param name="mileosLoginResult">The mileos login result.</param>
        public static void AddTraceError(string errorCode, MileosLoginResult mileosLoginResult)
        {
            TraceEventParameters parameters = new TraceEventParameters();
            // A non-null result reaching here means the login answered without a token.
            if (mileosLoginResult == null)
            {
                parameters.SetProperty("Details", "LoginResult is null");
            }
            else
            {
                parameters.SetProperty("Details", "Token is null");
            }

            Trace.TrackEvent(errorCode, parameters);
        }

        /// <summary>
        /// Fix erorr when getting mileos instances to connect.
        /// </summary>
        /// <param name="statusCode">The error status code.</param>
        /// <returns>The error message fixed.</returns>
        public static string FixGetOrganismsAPIErrorMessage(HttpStatusCode? statusCode)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(ApplicationResources.Instance.GetString("Core.Mileos.Message.GetOrganismsError"));
            // With a status code, its numeric value is written into the resource text; without
            // one, a period ends the first sentence.
            if (statusCode != null)
            {
                sb.AppendLine(ApplicationResources.Instance.GetString("Core.Mileos.Message.GetOrganismsCodeError", (int)statusCode.Value));
            }
            else
            {
                sb.AppendLine(".");
            }

            sb.Append(ApplicationResources.Instance.GetString("Core.Mileos.Message.GetOrganismsTryAgainLater"));

            return sb.ToString();
        }
    }
}
