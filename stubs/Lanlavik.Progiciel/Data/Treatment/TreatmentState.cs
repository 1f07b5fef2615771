// Stand-in for the maker's framework enum Lanlavik.Progiciel.Data.Treatment.TreatmentState: where a treatment stands.
namespace Lanlavik.Progiciel.Data.Treatment
{
    public enum TreatmentState
    {
        Pending = 0,
        Completed = 1,
        Success = 2,
        Error = 3
    }
}
