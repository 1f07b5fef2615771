// Stand-in for the maker's framework interface Lanlavik.Progiciel.Data.Licence.CheckVolumes.IManagedVolumeService: an application
// whose used volumes the licence keeps can have them reset.
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Data.Licence.CheckVolumes
{
    public interface IManagedVolumeService
    {
        BusinessResult ResetVolumes();
    }
}
