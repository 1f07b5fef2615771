using System;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    /// <summary>
    /// Why a spreading is restricted on its date (the RestrictionReason column of the spreading-days and catch-crop
    /// checks): one bit a reason, several may be set. The reasons from NumberOfDaysLeftToAuthorizedPeriodEnd to
    /// NumberOfDaysLeftToCatchCropIntakes are single bits in rising order (the catch-crop warning walks them by doubling).
    /// </summary>
    [Flags]
    public enum RestrictionReason
    {
        Uninitialized = 0,
        RestrictionFactorStrictlyPositive = 1,
        DaysAfterCatchCrop = 2,
        DaysAfterPreviousInput = 4,
        ThresholdNitrite = 8,
        NumberOfDaysLeftToAuthorizedPeriodEnd = 16,
        CatchCropIntakesDateReached = 32,
        NumberOfDaysLeftToCatchCropIntakes = 64
    }
}
