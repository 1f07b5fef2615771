using System;

namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>
    /// The outcome of the check or the export of one plot: the error code (null when it succeeded), the code of the
    /// business error the API gave, and the message for the user. PlotId is null when the error is about no plot
    /// (a failed sign-in): every plot is then in error.
    /// </summary>
    public class ProphylResult
    {
        /// <summary>The error codes of a result beside the check (ProphylCheck) and API (ProphylAPI) ones.</summary>
        public static class ProphylError
        {
            /// <summary>The plot was checked or sent without error (number chosen: no check or API code is 0).</summary>
            public const int Ok = 0;
        }

        public Guid? PlotId { get; set; }

        public int? Error { get; set; }

        /// <summary>Code of the business error the API answered (422).</summary>
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
