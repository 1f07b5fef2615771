// Stand-in for the maker's framework class Lanlavik.Windows.Data.UIListModuleManager: the manager of a list module's commands
// (those of every module manager).
namespace Lanlavik.Windows.Data
{
    public class UIListModuleManager : UIModuleManager
    {
        public UIListModuleManager()
        {
        }
    }
}
