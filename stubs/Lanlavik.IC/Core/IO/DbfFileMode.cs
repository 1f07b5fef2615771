// Stand-in for the maker's framework enum Lanlavik.IC.Core.IO.DbfFileMode: how a DBF table is opened.
namespace Lanlavik.IC.Core.IO
{
    public enum DbfFileMode
    {
        /// <summary>Opened for reading.</summary>
        Read
    }
}
