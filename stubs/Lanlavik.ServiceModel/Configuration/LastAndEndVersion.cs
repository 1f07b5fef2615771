// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.LastAndEndVersion: a synchronisation
// version range (last version synchronised, end version); two ranges with the same bounds are equal.
using System;

namespace Lanlavik.ServiceModel.Configuration
{
    public sealed class LastAndEndVersion : IEquatable<LastAndEndVersion>
    {
        public long LastVersion { get; set; }

        public long EndVersion { get; set; }

        public bool Equals(LastAndEndVersion other)
        {
            return other != null && LastVersion == other.LastVersion && EndVersion == other.EndVersion;
        }

        public override bool Equals(object obj) => Equals(obj as LastAndEndVersion);

        public override int GetHashCode() => HashCode.Combine(LastVersion, EndVersion);

        public static bool operator ==(LastAndEndVersion left, LastAndEndVersion right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(LastAndEndVersion left, LastAndEndVersion right) => !(left == right);
    }
}
