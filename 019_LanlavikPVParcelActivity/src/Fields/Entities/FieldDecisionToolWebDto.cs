/*
 * Carries a decision tool's integer identifier and its display name.
 */
namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

public class FieldDecisionToolWebDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}
