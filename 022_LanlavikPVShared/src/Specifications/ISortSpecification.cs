/*
 * A specification that carries a mutable list of sort descriptors and is invariant in its type
 * parameter.
 */
namespace Lanlavik.PV.Shared.Specifications;

public interface ISortSpecification<TDomain> : ISpecification<TDomain>
{
    public List<SortDescriptor> SortDescriptors { get; set; }

}
