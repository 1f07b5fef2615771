// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Treatment.TreatmentType: the type of a treatment.
namespace Lanlavik.Progiciel.Data.Treatment
{
    public class TreatmentType
    {
        public short Id { get; set; }
    }
}
