/*
 * Carries the outcome of a create-from-referential call: optional new id, code-existence flag and
 * name-uniqueness flag.
 */
namespace Lanlavik.PV.ExternalServices.Domain.Phytos;

public sealed class CreateFromReferentialResult
{
    public Guid? Id { get; set; }
    public bool IsCodeExisting { get; set; }
    public bool IsUniqueName { get; set; }
    public string? ExistingPhytoCode { get; set; }
} 
