// Stand-in for Lanlavik.IC.Common.Flags: the value of a flags enum made of the given flags.
using System;

namespace Lanlavik.IC.Common
{
    public static class Flags
    {
        /// <summary>The value holding exactly the given flags (their union).</summary>
        public static T FlagsX<T>(params T[] flags) where T : struct, Enum
        {
            ulong bits = 0;
            foreach (T flag in flags)
            {
                bits |= Convert.ToUInt64(flag);
            }
            return (T)Enum.ToObject(typeof(T), bits);
        }
    }
}
