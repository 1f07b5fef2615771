/*
 * A viewer with a single View call that shows its content.
 */
namespace Lanlavik.PV.Core.Supply.Phyto.EPhy
{
    public interface IEPhyViewer
    {
        void View();
    }
}
