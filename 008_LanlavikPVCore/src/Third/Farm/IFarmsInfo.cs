/*
 * Counts the farms belonging to the farm group with the given Guid.
 */
using System;

namespace Lanlavik.PV.Core.Third.Farm
{
    public interface IFarmsInfo
    {
        int GetFarmsCountInSameGroup(Guid farmGroupId);
    }
}
