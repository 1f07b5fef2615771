// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.CheckVolumes.UsedVolumeCollection.
using System.Collections.Generic;

namespace Lanlavik.Progiciel.Data.Licence.CheckVolumes
{
    public class UsedVolumeCollection : List<UsedVolume>
    {
    }
}
