using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Row version of an entity as read from the database, used to detect a concurrent change at save.
    /// A new instance carries no version (an entity not yet saved).
    /// </summary>
    public class superTimeStamp
    {
        public superTimeStamp()
        {
        }

        public superTimeStamp(byte[] value)
        {
            Value = value;
        }

        /// <summary>The row version bytes; null for an entity not yet saved.</summary>
        public byte[] Value { get; set; }
    }
}
