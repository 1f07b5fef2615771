/*
 * Contract that tests one entity against a rule; it is contravariant, so a specification for a
 * base type can stand in for a derived one.
 */
namespace Lanlavik.PV.Shared.Specifications;

public interface ISpecification<in TDomain>
{
    bool IsSatisfiedBy(TDomain entity);
}
