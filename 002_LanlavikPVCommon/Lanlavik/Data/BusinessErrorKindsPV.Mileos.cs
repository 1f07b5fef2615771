namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>
        /// The base of the errors of the Mileos decision tool (its API): they run from PVBaseMileosAPI + 1 to
        /// PVBaseMileosAPI + 99 (see <see cref="MileosAPI"/>). The first thousand no other group takes.
        /// </summary>
        public const int PVBaseMileosAPI = 39000;
    }

    /// <summary>The errors of the Mileos decision tool's API, past <see cref="BusinessErrorKindsPV.PVBaseMileosAPI"/>.</summary>
    public static class MileosAPI
    {
        /// <summary>The plots' data could not be sent to the tool, or its answer not read.</summary>
        public const int SendAndReceiveError = BusinessErrorKindsPV.PVBaseMileosAPI + 1;

        /// <summary>The tool gave no indices for a plot.</summary>
        public const int GetIndicesError = BusinessErrorKindsPV.PVBaseMileosAPI + 2;
    }
}
