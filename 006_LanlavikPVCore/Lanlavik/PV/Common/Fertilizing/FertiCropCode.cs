namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Codes of the crops of the fertilizing referential (PV_System.FertiCrop.Code) the rules compare with. The
    /// referential's rows are not in the first commit: each code the callers name stands here for itself.
    /// </summary>
    public static class FertiCropCode
    {
        /// <summary>The hybrid rapeseed.</summary>
        public const string COLZHYS = "COLZHYS";
    }
}
