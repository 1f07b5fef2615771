// Stand-in for the maker's framework class Lanlavik.Container: a backup made for a description.
namespace Lanlavik
{
    public class Container
    {
        public Container(ContainerDescription containerDescription)
        {
            ContainerDescription = containerDescription;
        }

        public ContainerDescription ContainerDescription { get; }
    }
}
