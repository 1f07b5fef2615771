// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.InternalLicenceProvider: the maker's internal
// licence, which tells whether the machine is one of the maker's employees'. No such licence is installed here: the
// answer is always no.
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Windows
{
    public static class InternalLicenceProvider
    {
        /// <summary>Whether the machine holds the maker's internal licence: never here.</summary>
        public static BusinessResult<bool> IsEmployeeMachine(bool useCache)
        {
            return new BusinessResult<bool>(false);
        }
    }
}
