/*
 * Renders an exception as a multi-line French text block with its type, message, source, target
 * method and stack trace. When there is a direct inner exception, its message and stack trace
 * follow.
 */
using System;
using System.Text;

namespace Lanlavik.PV.Common.Traces.Exceptions
{
    public static class ExceptionExtension
    {
        /// <summary>
        /// Null members such as Source or StackTrace appear as empty text, because String.Format
        /// renders null arguments as empty.
        /// </summary>
        public static string ToReadableString(this Exception ex)
        {
            StringBuilder exceptionDetails = new StringBuilder();

            // The format string already ends with CRLF, and AppendLine adds another line break, so
            // a blank line separates this block from the inner-exception section.
            exceptionDetails.AppendLine(
                                                String.Format(
                                                                "[Erreur] Exception capturée :\r\n" +
                                                                "- Type : {0}\r\n" +
                                                                "- Message : {1}\r\n" +
                                                                "- Source : {2}\r\n" +
                                                                "- Méthode cible : {3}\r\n" +
                                                                "- Pile d'appel :\r\n{4}\r\n",
                                                                ex.GetType().FullName,
                                                                ex.Message,
                                                                ex.Source,
                                                                ex.TargetSite,
                                                                ex.StackTrace
                                                              )
                                        );

            // Only the first inner exception is written. Deeper exceptions in its chain and its
            // type are not included.
            if (ex.InnerException != null)
            {
                exceptionDetails.AppendLine(
                                                                "--- Inner Exception ---\r\n" +
                                                                "- Message : " + ex.InnerException.Message + "\r\n" +
                                                                "- Pile d'appel : " + ex.InnerException.StackTrace
                                          );
            }

            return exceptionDetails.ToString();
        }
    }
}
