// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.CheckVolumes.UsedVolume: one volume limited by a
// licence (by its code), the count used and the resource naming it.
namespace Lanlavik.Progiciel.Data.Licence.CheckVolumes
{
    public class UsedVolume
    {
        public string Code { get; set; }

        public string ResourceId { get; set; }

        public double Value { get; set; }
    }
}
