// Stand-in for the framework's city of a postal address (Lanlavik.Progiciel.Data.PostalAddress.City): the code of its
// second-level region (the French department), which the plot and fertilizing rules read.
namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class City
    {
        public string RegionLevel2Code { get; set; }
    }
}
