/*
 * Formats every violation of a BusinessResult as one text line giving its level, error kind and
 * message, for tracing.
 */
using System;
using System.Text;

namespace Lanlavik.PV.Common.Traces.BusinessResults
{
    public static class BusinessResultExtension
    {
        /// <summary>
        /// Method for converting businessResults to a human readable string.
        /// </summary>
        public static string ToReadableString(this Data.BusinessResult br)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var v in br.AllViolations())
                sb.AppendLine(String.Format("Level : {0} - ErrorKind : {1} - Message : {2}", v.Level, v.ErrorKind, v.Message));

            // An empty string results when there are no violations.
            return sb.ToString();
        }

    }
}
