// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.Activity: an activity a licence covers.
namespace Lanlavik.Progiciel.Data.Licence
{
    public class Activity
    {
        public string Code { get; set; }
    }
}
