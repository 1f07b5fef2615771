/*
 * Contract that creates an item from a referential entry, given its single-id code and name.
 */
namespace Lanlavik.PV.ExternalServices.Domain.Phytos;

public interface IPhytoAdapter
{
    Task<CreateFromReferentialResult> CreateFromReferentialAsync(
        string singleIdCode, 
        string name, 
        CancellationToken cancellationToken = default);
}
