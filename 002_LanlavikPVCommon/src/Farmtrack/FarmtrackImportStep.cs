namespace Lanlavik.PV.Common.Farmtrack
{
    /// <summary>
    /// The steps of the Farmtrack import's wizard (their ids): the parameters of the import asked, the data downloaded
    /// (the wait), then the download's end.
    /// </summary>
    public static class FarmtrackImportStep
    {
        public const string GetParameter = "GetParameter";

        public const string ImportData = "ImportData";

        public const string WaitData = "WaitData";
    }
}
