namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The values a yes/no column stored as a short takes (IsCropsKept, IsSIEKept, HasPlot...): 1 yes, 0 no, as
    /// <see cref="BooleanResponse"/> numbers them.
    /// </summary>
    public static class ConstantForBoolean
    {
        /// <summary>Yes (1).</summary>
        public const short YesShort = (short)BooleanResponse.Yes;

        /// <summary>No (0).</summary>
        public const short NoShort = (short)BooleanResponse.No;
    }
}
