// Stand-in for the maker's framework enum Lanlavik.IO.Ionic.Zip.Zip64Option: when Zip64 is used, as DotNetZip's.
namespace Lanlavik.IO.Ionic.Zip
{
    public enum Zip64Option
    {
        Never = 0,
        AsNecessary = 1,
        Always = 2
    }
}
