// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.Module: a commercial module a licence grants.
namespace Lanlavik.Progiciel.Data.Licence
{
    public class Module
    {
        public string Code { get; set; }
    }
}
