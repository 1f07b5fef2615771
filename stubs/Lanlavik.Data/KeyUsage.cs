// Stand-in for the maker's framework enum Lanlavik.Data.KeyUsage: what the key of an entity is asked for (reading the
// entity, or writing it).
namespace Lanlavik.Data
{
    public enum KeyUsage
    {
        ReadKey = 0,
        WriteKey = 1
    }
}
