/*
 * Declares a partial view class over CurrentVersions entities that needs no setup of its own.
 */
namespace Lanlavik.PV.Core.Mobility.Test.SynchronizationTest
{
    public partial class CurrentVersionsView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Sync.CurrentVersions>
    {
        public CurrentVersionsView()
        {
        }
    }
}
