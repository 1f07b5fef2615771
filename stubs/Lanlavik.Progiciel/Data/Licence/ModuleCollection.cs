// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.ModuleCollection: the modules of a licence.
using System.Collections.ObjectModel;

namespace Lanlavik.Progiciel.Data.Licence
{
    public class ModuleCollection : Collection<Module>
    {
    }
}
