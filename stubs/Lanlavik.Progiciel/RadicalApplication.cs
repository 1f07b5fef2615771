// Stand-in for the maker's framework enum Lanlavik.Progiciel.RadicalApplication: the application (product line) a component belongs to.
namespace Lanlavik.Progiciel
{
    public enum RadicalApplication
    {
        Undefined = 0,
        LanlavikPV = 1,
        CRM = 2,
        PerformanceVous = 3,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        CRM_CLOUD = 4
    }
}
