// Stand-in for the framework's city of a postal address (Lanlavik.Progiciel.Data.PostalAddress.City): the code of its
// second-level region (the French department), which the plot and fertilizing rules read; its id (a Guid as text),
// code, name and postal code, and its region's name, which the spreading-unit and cadastral screens copy.
namespace Lanlavik.Progiciel.Data.PostalAddress
{
    public class City
    {
        public string Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string PostalCode { get; set; }

        public string RegionLevel2Code { get; set; }

        public string RegionLevel2Name { get; set; }
    }
}
