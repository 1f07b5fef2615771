using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// An advice whose farm and harvest year have their fertilizing data computed again (the advices, written in 006,
    /// are handed to <see cref="UpdateFertiDataParams"/> through it).
    /// </summary>
    public interface IFertiDataAdvice
    {
        Guid FarmId { get; }

        Guid? HarvestYearId { get; }
    }
}
