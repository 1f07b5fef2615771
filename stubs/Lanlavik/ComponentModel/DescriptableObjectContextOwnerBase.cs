// Stand-in for the maker's framework class Lanlavik.ComponentModel.DescriptableObjectContextOwnerBase: a context owner
// that makes and keeps the objects of descriptions in its object context (application-, session-, global- and
// workstation-scoped ones are shared by all owners).
namespace Lanlavik.ComponentModel
{
    public abstract class DescriptableObjectContextOwnerBase : IObjectProvider, IObjectProviderOwner
    {
        private readonly ObjectContext _context = new ObjectContext();

        ObjectContext IObjectProviderOwner.Context => _context;

        public T InstanceFor<T>(IObjectDescription<T> description) where T : class => _context.InstanceFor(description);
    }
}
