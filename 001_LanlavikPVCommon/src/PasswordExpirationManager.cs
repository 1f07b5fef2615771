/*
 * Inspects the result of a sign-in for "password will soon expire" and "password expired"
 * violations, and adjusts their messages from application resources. In technician mode the
 * violations are shown and then the default configuration is reloaded, saved, and the application
 * closed. Otherwise the message is only amended, for later display elsewhere. Local configurations
 * skip every check.
 */
namespace Lanlavik.PV.Common
{
    using System.Linq;
    using System.Text;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.ServiceModel.Configuration;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;

    public sealed class PasswordExpirationManager
    {
        private readonly Application _application;
        private readonly BusinessResult _authenticationResult;

        /// <summary>
        /// Error kinds are read once from the framework's domain constants and compared against
        /// each violation's ErrorKind.
        /// </summary>
        private static readonly int PasswordWillSoonExpireErrorKind = FrameworkBusinessErrorKinds.DomainRef.PasswordWillSoonExpire;
        private static readonly int PasswordExpiredErrorKind = FrameworkBusinessErrorKinds.DomainRef.PasswordExpired;

        private const string ExpiredTechnicianPasswordErrorResource = "Sync.Message.ExpiredTechnicianPasswordError";
        private const string ExpiredPasswordErrorResource = "Sync.Message.ExpiredPasswordError";
        private const string SoonExpiredTechnicianPasswordWarningResource = "Sync.Message.SoonExpiredTechnicianPasswordWarning";
        private const string SoonExpiredPasswordWarningResource = "Sync.Message.SoonExpiredPasswordWarning";

        public PasswordExpirationManager(Application application, BusinessResult authenticationResult)
        {
            _application = application;
            _authenticationResult = authenticationResult;
        }

        /// <summary>
        /// Technician mode means the current deployment configuration is not the default one, which
        /// ForceNetConfigAndClose restores.
        /// </summary>
        private static bool IsConnectedAsTechnician => !DynamicDeploymentManager.IsCurrentConfigDefault;

        private static bool PasswordWillSoonExpired(BusinessResult br)
        {
            return br.HasViolations(PasswordWillSoonExpireErrorKind);
        }

        private static bool PasswordHasExpired(BusinessResult br)
        {
            return br.HasViolations(PasswordExpiredErrorKind);
        }

        private static void ReplaceMessage(BusinessResult businessResult, int errorKind, string resource)
        {
            // First throws when no violation has this kind; Execute calls it only after
            // HasViolations confirmed that kind.
            var violation = businessResult.Violations.First(item => item.ErrorKind == errorKind);
            violation.Message = ApplicationResources.Instance.GetString(resource);
        }

        private static void CompleteMessage(BusinessResult businessResult, int errorKind, string resource)
        {
            // When no violation has this kind, nothing changes.
            var violation = businessResult.Violations.FirstOrDefault(item => item.ErrorKind == errorKind);

            if (violation != null)
            {
                var sb = new StringBuilder();
                // The amended message is the original text followed by the resource text, each
                // ending with a line break.
                sb.AppendLine(violation.Message);
                sb.AppendLine(ApplicationResources.Instance.GetString(resource));

                violation.Message = sb.ToString();
            }
        }

        private void ForceNetConfigAndClose()
        {
            // On reload la config par défaut (host=net).
            DynamicDeploymentManager.LoadDefaultConfig();
            DynamicDeploymentManager.SaveCurrentConfig();

            _application.Close();
        }

        public void Execute()
        {
            if (PVContextManager.CurrentConfigurationType == ConfigurationType.Local)
                return;

            // The soon-expire check runs first and returns, so a result holding both kinds gets
            // only the soon-expire handling.
            if (PasswordWillSoonExpired(this._authenticationResult))
            {
                if (IsConnectedAsTechnician)
                {
                    CompleteMessage(this._authenticationResult, PasswordWillSoonExpireErrorKind, SoonExpiredTechnicianPasswordWarningResource);

                    UIBusinessResultHelper.ShowViolations(this._authenticationResult, true);
                    ForceNetConfigAndClose();
                }
                else
                {
                    CompleteMessage(this._authenticationResult, PasswordWillSoonExpireErrorKind, SoonExpiredPasswordWarningResource);
                }

                return;
            }

            if (PasswordHasExpired(this._authenticationResult))
            {
                if (IsConnectedAsTechnician)
                {
                    // For a technician the expired message is replaced entirely, while in every
                    // other case the resource text is appended.
                    ReplaceMessage(this._authenticationResult, PasswordExpiredErrorKind, ExpiredTechnicianPasswordErrorResource);

                    UIBusinessResultHelper.ShowViolations(this._authenticationResult, true);
                    ForceNetConfigAndClose();
                }
                else
                {
                    CompleteMessage(this._authenticationResult, PasswordExpiredErrorKind, ExpiredPasswordErrorResource);
                }
            }
        }

        public static bool ProposeChangePasswordNowIfAlmostExpired()
        {
            // True only outside technician mode, the case in which Execute leaves the application
            // open.
            return !IsConnectedAsTechnician;
        }
    }
}
