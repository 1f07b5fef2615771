namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Codes of the meadow farming modes (FertiListData of kind MeadowFarmingMode): pastures and grazings, mowings for
    /// silage, wrapping or hay. Each code is its own name.
    /// </summary>
    public static class MeadowFarmingModeCode
    {
        public const string FASTROTATIONPASTURE = "FASTROTATIONPASTURE";

        public const string FREEINTENSIVEPASTURE = "FREEINTENSIVEPASTURE";

        public const string SLOWROTATIONPASTURE = "SLOWROTATIONPASTURE";

        public const string FASTROTATIONGRAZING = "FASTROTATIONGRAZING";

        public const string SLOWROTATIONGRAZING = "SLOWROTATIONGRAZING";

        public const string SILAGING = "SILAGING";

        public const string WRAPPING = "WRAPPING";

        public const string EARLYHAY = "EARLYHAY";

        public const string HAYREGROWTH = "HAYREGROWTH";

        public const string LATEHAY = "LATEHAY";

        public const string SAPPYHARVESTING = "SAPPYHARVESTING";

        public const string EXCLUSIVEMOWING = "EXCLUSIVEMOWING";
    }
}
