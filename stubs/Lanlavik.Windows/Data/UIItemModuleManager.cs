// Stand-in for the maker's framework class Lanlavik.Windows.Data.UIItemModuleManager: the manager of an item module's commands
// (those of every module manager).
namespace Lanlavik.Windows.Data
{
    public class UIItemModuleManager : UIModuleManager
    {
        public UIItemModuleManager()
        {
        }
    }
}
