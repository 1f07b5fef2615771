using System;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>What of a third's user is read or written, as flags: the core data (login, directory), the data specific
    /// to the product, both, the user attached to the third, the description and the function description.</summary>
    [Flags]
    public enum UserInfoLevels
    {
        None = 0,
        UserCoreInfos = 1,
        UserSpecificInfos = 2,
        AllInfos = UserCoreInfos | UserSpecificInfos,
        AttachedUser = 4,
        Description = 8,
        FunctionDescription = 16
    }
}
