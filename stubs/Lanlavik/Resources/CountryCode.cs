// Stand-in for the maker's framework enum Lanlavik.Resources.CountryCode: the ISO codes of the countries the resources are given for.
namespace Lanlavik.Resources
{
    public enum CountryCode
    {
        FR,
        BE,
        CH,
        ES,
        PT,
        CA,
        /// <summary>A licence of any other country (the foreign solutions).</summary>
        OTHER
    }
}
