// Stand-in for the maker's framework class Lanlavik.ContainerProvider: a backup provider. It describes what it backs up
// (a container description, completed with sub-descriptions and business informations), fills a container when a backup
// is made and restores one, with the context the backup tool gives it.
namespace Lanlavik
{
    public abstract class ContainerProvider
    {
        /// <summary>What the backup tool gives the provider for the backup or restore running (a <see cref="BackupProviderContext"/>).</summary>
        public object ProviderContext { get; set; }

        /// <summary>The description of what the provider backs up, under its registered id.</summary>
        public ContainerDescription Describe(System.Guid providerId)
        {
            ContainerDescription description = new ContainerDescription(providerId, null);
            CompleteSubDescriptions(description);
            return description;
        }

        /// <summary>Makes the container of a backup for a description.</summary>
        public Container CreateContainer(ContainerDescription description)
        {
            Container container = new Container(description);
            CreateElementOfContainer(container);
            return container;
        }

        /// <summary>Restores a backed-up container.</summary>
        public void Restore(Container container, object providerContext)
        {
            ProviderContext = providerContext;
            RestoreElementOfContainer(container);
        }

        protected abstract void CompleteSubDescriptions(ContainerDescription containerDescription);

        protected abstract void CreateElementOfContainer(Container containerGenerated);

        protected abstract void RestoreElementOfContainer(Container containerParent);
    }
}
