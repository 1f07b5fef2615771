// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Domain.Domain: a customer domain of the user directory.
namespace Lanlavik.Progiciel.Data.Domain
{
    public class Domain
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
