// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.ServiceApplication: the application a service host
// loads. The host runs its Start, then finds the services of the application and serves each for the contract it implements
// (RegisterServices); the hooks below are what the application tells the host (user directory, domain databases, sign-in,
// maintenance).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Domain;
using Lanlavik.Progiciel.Task;
using Lanlavik.ServiceModel;

namespace Lanlavik.Progiciel.ServiceModel
{
    public abstract class ServiceApplication
    {
        /// <summary>The user directory of the application.</summary>
        public abstract UserDirectoryBase CustomUserDirectory { get; }

        /// <summary>How the database of a new domain is made.</summary>
        public abstract DataBaseCreationMode ApplicationDataBaseCreationMode { get; }

        /// <summary>The files a new domain's database is copied from.</summary>
        public abstract DataBaseFiles GetApplicationDataBaseReferenceFiles(DataBaseCreationContext dbCreationContext);

        /// <summary>Whether the domain's data is initialized.</summary>
        public abstract bool IsApplicationDomainInitialized(int domainId, out BusinessResult br);

        /// <summary>The application's checks once a user is authenticated: false refuses the sign-in.</summary>
        public abstract bool AfterAuthentication(User authenticatedUser, out BusinessResult br);

        /// <summary>What the host adds to the exceptions it logs.</summary>
        public abstract string ExceptionLogInformation { get; }

        public abstract IUserMaintenanceConfiguration GetUserMaintenanceConfiguration();

        /// <summary>Id of the application's client in Azure (maintenance sign-in).</summary>
        public abstract string ApplicationAzureClientId { get; }

        public abstract string ApplicationAzureClientIdForTest { get; }

        /// <summary>Whether the user may sign in to the maintenance of the application.</summary>
        public abstract BusinessResult<bool> IsUserAuthorizedForMaintenance(User user, string userLogin, IReadOnlyCollection<string> membersOf);

        /// <summary>What the application does when the host starts it.</summary>
        protected virtual void Start()
        {
        }

        /// <summary>Names of the libraries (files) of the program's folder the contract search skips.</summary>
        protected virtual Collection<string> LibrariesWithoutContracts => new Collection<string>();

        /// <summary>What the host does first: runs the application's Start.</summary>
        public void Run()
        {
            Start();
        }

        /// <summary>
        /// The contract search: loads each library of the program's folder that LibrariesWithoutContracts does not name. The
        /// public interfaces they declare are the contracts; the public classes that implement a contract and can be created
        /// are the services. Each contract that one service implements is registered with ServiceProvider.Instance, so that
        /// ServiceProviderHelper&lt;contract&gt;.Instance reaches it (the service is created on the first call); a contract
        /// that several services implement is left out and listed in the answer. The host's own services (the sign-in
        /// service's secrets and server configuration, the treatment reports, the task manager) are registered beside them.
        /// </summary>
        public ServiceRegistration RegisterServices()
        {
            var skipped = new HashSet<string>(LibrariesWithoutContracts, StringComparer.OrdinalIgnoreCase);
            var searched = new List<Assembly>();
            foreach (string file in Directory.GetFiles(PathUtils.GetCurrentAssemblyPath(), "*.dll").OrderBy(f => f, StringComparer.Ordinal))
            {
                if (skipped.Contains(Path.GetFileName(file)))
                    continue;
                Assembly assembly = LoadLibrary(file);
                if (assembly != null && assembly != typeof(IServiceBase).Assembly && assembly != typeof(ServiceApplication).Assembly)
                    searched.Add(assembly);
            }

            List<Type> types = searched.SelectMany(LoadableTypes).Where(t => t.IsPublic).ToList();
            var contracts = new HashSet<Type>(types.Where(t => t.IsInterface && !t.ContainsGenericParameters));
            var servicesByContract = new Dictionary<Type, List<Type>>();
            foreach (Type service in types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null))
            {
                foreach (Type contract in service.GetInterfaces().Where(contracts.Contains))
                {
                    if (!servicesByContract.TryGetValue(contract, out List<Type> services))
                        servicesByContract[contract] = services = new List<Type>();
                    services.Add(service);
                }
            }

            // The host's own services (its library is not searched) are served beside the application's.
            servicesByContract[typeof(IAuthenticationService)] = new List<Type> { typeof(AuthenticationService) };
            servicesByContract[typeof(ITreatmentReportService)] = new List<Type> { typeof(TreatmentReportService) };
            servicesByContract[typeof(ITaskManagerService)] = new List<Type> { typeof(TaskManagerService) };

            var registration = new ServiceRegistration { SearchedLibraries = searched.Select(a => a.GetName().Name).ToList() };
            foreach (KeyValuePair<Type, List<Type>> entry in servicesByContract.OrderBy(e => e.Key.FullName, StringComparer.Ordinal))
            {
                if (entry.Value.Count == 1)
                {
                    ServiceProvider.Instance.Register(entry.Key, entry.Value[0]);
                    registration.Services[entry.Key] = entry.Value[0];
                }
                else
                {
                    registration.AmbiguousContracts[entry.Key] = entry.Value;
                }
            }

            return registration;
        }

        private static Assembly LoadLibrary(string file)
        {
            AssemblyName name;
            try
            {
                name = AssemblyName.GetAssemblyName(file);
            }
            catch (BadImageFormatException)
            {
                // A native library: it holds no contract.
                return null;
            }

            try
            {
                return Assembly.Load(name);
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(file);
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>What the contract search registered.</summary>
    public class ServiceRegistration
    {
        /// <summary>The libraries searched for contracts and services.</summary>
        public IReadOnlyList<string> SearchedLibraries { get; set; }

        /// <summary>The service registered for each contract.</summary>
        public Dictionary<Type, Type> Services { get; } = new Dictionary<Type, Type>();

        /// <summary>The contracts several services implement, left out.</summary>
        public Dictionary<Type, List<Type>> AmbiguousContracts { get; } = new Dictionary<Type, List<Type>>();
    }
}
