/*
 * Declares an empty class with no members and no base type.
 */
namespace Lanlavik.PV.Core.Mobility.WizardOrganismMobility
{
    public class WizardOrganismMobilityView
    {
    }
}
