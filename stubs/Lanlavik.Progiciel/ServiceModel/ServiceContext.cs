// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.ServiceContext: who calls a service (user, domain, language), per call flow.
using System.Globalization;
using System.Threading;
using Lanlavik.Progiciel.Data.Licence;

namespace Lanlavik.Progiciel.ServiceModel
{
    public class ServiceContext : Lanlavik.ServiceModel.ServiceContextBase
    {
        /// <summary>The context of the current call flow; the host sets it for each call.</summary>
        public static new ServiceContext Current
        {
            get => Lanlavik.ServiceModel.ServiceContextBase.Current as ServiceContext;
            set => Lanlavik.ServiceModel.ServiceContextBase.Current = value;
        }

        public string ClientId { get; set; }

        /// <summary>The password the user signed in with (the host sets it with the user).</summary>
        public string Password { get; set; }

        public int DomainId { get; set; }

        public CultureInfo Language { get; set; } = CultureInfo.InvariantCulture;

        public string Country { get; set; }

        public string DataBaseName { get; set; }

        /// <summary>The label of the data set (the domain's database) the call works on.</summary>
        public string DataSetLabel { get; set; }

        public InstalledLicence InstalledLicence { get; set; } = new InstalledLicence();

        /// <summary>The application (product line) the call is made for.</summary>
        public RadicalApplication RadicalApplication { get; set; }

        /// <summary>Takes on the identity an external context gives (domain, client, user, data set, language, application):
        /// the calls that follow work for it.</summary>
        public void CopyFromExternalContext(ExternalContextV1 externalContext)
        {
            if (externalContext == null)
                throw new System.ArgumentNullException(nameof(externalContext));
            DomainId = externalContext.DomainId;
            ClientId = externalContext.ClientId;
            UserId = externalContext.UserId;
            DataSetLabel = externalContext.DataSetLabel;
            if (!string.IsNullOrEmpty(externalContext.Language))
                Language = CultureInfo.GetCultureInfo(externalContext.Language);
            if (!string.IsNullOrEmpty(externalContext.RadicalApplication) && System.Enum.TryParse(externalContext.RadicalApplication, out RadicalApplication application))
                RadicalApplication = application;
        }

        /// <summary>Takes on the values a client passes with its call: its language and application, and for the product's
        /// client context its client id and domain.</summary>
        public void CopyFrom<T>(T clientContext) where T : Lanlavik.ServiceModel.ClientContextBase
        {
            if (clientContext is ClientContext context)
            {
                if (context.Language != null)
                    Language = context.Language;
                if (!string.IsNullOrEmpty(context.RadicalApplication) && System.Enum.TryParse(context.RadicalApplication, out RadicalApplication application))
                    RadicalApplication = application;
                if (!string.IsNullOrEmpty(context.ClientId))
                    ClientId = context.ClientId;
                if (context.DomainId != 0)
                    DomainId = context.DomainId;
            }
        }
    }
}
