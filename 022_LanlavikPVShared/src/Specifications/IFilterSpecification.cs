/*
 * A specification that also carries a settable domain id and is contravariant in the entity type.
 */
namespace Lanlavik.PV.Shared.Specifications;

public interface IFilterSpecification<in TDomain> : ISpecification<TDomain>
{
    public int DomainId { get; set; }
}
