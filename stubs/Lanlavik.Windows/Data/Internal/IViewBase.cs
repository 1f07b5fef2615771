// Stand-in for the maker's framework interface Lanlavik.Windows.Data.Internal.IViewBase: any view or module as the
// screens hand it on to show the messages of a service's result (CheckBusinessResult).
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.Internal
{
    public interface IViewBase
    {
        /// <summary>Keeps the violations of the result for display; true when it holds no error.</summary>
        bool CheckBusinessResult(BusinessResult businessResult);
    }
}
