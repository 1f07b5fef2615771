using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Informations helper
    /// </summary>
    public class InformationHelper
    {
        /// <summary>
        /// Retrieve the application name
        /// </summary>
        /// <returns>application name</returns>
        /// <remarks>Use this method to ensure consistency of the application name between the application, shortcut and others.</remarks>
        public static string GetApplicationName()
        {
            return ApplicationResources.Instance.GetString("Core.Third.Information.ApplicationName");
        }

        /// <summary>
        /// Retrieve the standard name of the application (its code, as the mobile exchange files give it)
        /// </summary>
        /// <returns>application standard name</returns>
        public static string GetApplicationStandardName()
        {
            return ApplicationResources.Instance.GetString("Core.Third.Information.ApplicationStandardName");
        }

        /// <summary>
        /// Retrieve the long application name
        /// </summary>
        /// <returns>application name</returns>
        /// <remarks>Use this method to ensure consistency of the long application name between the application, shortcut and others.</remarks>
        public static string GetLongApplicationName()
        {
            // The year is read from resources and parsed with the current culture, so a missing or
            // non-numeric resource value throws here and in every title built on it.
            return GetApplicationName() + " " + GetYear();
        }

        /// <summary>
        /// Retrieve the short title, without administration related informations
        /// </summary>
        /// <returns>Short title</returns>
        /// <remarks>Use this method to ensure consistency of the short title between the application, shortcut and others.</remarks>
        public static string GetShortTitle()
        {
            // Short title is the application name, the commercial year and the version label, each
            // separated by one space.
            return GetLongApplicationName() + " " + GetVPrefixedYearVersion();
        }

        /// <summary>
        /// Retrieve the main window title
        /// </summary>
        /// <param name="titleInformations">informations needed to build title</param>
        /// <returns>Title of window</returns>
        /// <remarks>Use this method to ensure consistency of the title of main windows between dev, validation and preprod environments.</remarks>
        public static string GetTitle(TitleInformations titleInformations, Version version, bool isEmployeeMachine)
        {
            // Both the container and its ApplicationInformation must be set, because the branches
            // below read domain and farm names from it without further null checks.
            ParameterHelper.CheckNullParameter(titleInformations, nameof(titleInformations));
            ParameterHelper.CheckNullParameter(titleInformations.ApplicationInformation, "titleInformations.ApplicationInformation");

            // Each segment below is appended with a " - " separator, so the order of the blocks is
            // the order shown in the window title.
            string title = GetShortTitle();
            // Customers
            if (titleInformations.CustomerKind == CustomerKind.DairyManufacturer)
            {
                // If there is more than one available domains
                if (titleInformations.ApplicationInformation.DomainCount > 1)
                {
                    // Add name of current domain 
                    title = title + " - " + titleInformations.ApplicationInformation.CurrentDomainName;
                }
            }
            // Farms
            else if (titleInformations.CustomerKind == CustomerKind.FarmOrGroup)
            {
                // Administrator mode
                if (titleInformations.UserKind == UserKind.Administrator)
                {
                    // Add Name of farm
                    title = title + " - " + titleInformations.ApplicationInformation.FarmGroupName;
                }
                else
                {
                    //Employee
                    if (isEmployeeMachine)
                    {
                        // On an employee machine the domain name comes before the data mode, farm
                        // name and harvest year.
                        title = title + " - " + titleInformations.ApplicationInformation.CurrentDomainName;
                    }

                    // Add central or local mode
                    switch (titleInformations.OrganismMobilityMode)
                    {
                        // Any mobility mode other than Online or Offline adds no data-mode
                        // segment.
                        case OrganismMobilityMode.Online:
                            title = title + " - " + ApplicationResources.Instance.GetString("Core.Third.Information.CentralDatas");
                            break;
                        case OrganismMobilityMode.Offline:
                            // Only the date part of the last synchronisation is shown, formatted
                            // as a short date in the current culture.
                            title = title
                                    + " - "
                                    + ApplicationResources.Instance.GetString("Core.Third.Information.LocalDatas")
                                    + " "
                                    + ApplicationResources.Instance.GetString("Core.Third.Information.LastSyncInfo", titleInformations.LastSyncDate.Date.ToShortDateString());
                            break;
                    }

                    // Add Farm name
                    if (!string.IsNullOrEmpty(titleInformations.FarmName))
                    {
                        // An empty or null farm name adds nothing, so no dangling separator
                        // appears.
                        title = title + " - " + titleInformations.FarmName;
                    }

                    // Add harvest year
                    title = title + " - " + ApplicationResources.Instance.GetString("Core.Third.Information.HarvestYear") + titleInformations.HarvestYear.ToString(CultureInfo.CurrentCulture);
                }
            }

            // Server information comes after the customer-specific parts and before the test
            // version, and may be an empty string.
            title += GetServiceInfra(titleInformations);

            // Configuration test (display version after shortName)
            if (ContextHelper.IsCurrentConfigTest())
            {
                // A null version still produces the brackets, giving " []" at the end of the
                // title.
                title = title
                            + " ["
                                + version?.ToString()
                            + "]";
            }

            // AdministratorMData context
            if (titleInformations.PVContextLevel == PVContextLevel.AdministratorMData)
            {
                // The administrator label is joined with a single space, not " - ", so it reads as
                // a suffix of the previous segment.
                title = title + " " + ApplicationResources.Instance.GetString("Ribbon.AdministratorMode");
            }

            return title;
        }

        /// <summary>
        /// Retrieve servers informations
        /// </summary>
        /// <param name="titleInformations">informations needed to build title</param>
        /// <returns>Title with server informations added</returns>
        private static string GetServiceInfra(TitleInformations titleInformations)
        {
            // Starts empty so that an unknown or missing service address adds nothing to the
            // title.
            string title = string.Empty;
            bool isServiceInfraFound = false;

            // The flag stops later checks from running once a match is found, so the first
            // matching host fragment wins.
            if(titleInformations.ServiceUri.IsNullOrEmpty())
            {
                isServiceInfraFound = true;
            }
            if (!isServiceInfraFound && titleInformations.ServiceUri.Contains("preprodclient-geofolia"))
            {
                isServiceInfraFound = true;
                // Unlike the other two cases, this label has no leading " - " separator.
                title = ApplicationResources.Instance.GetString("Core.Third.Information.PreProdClient");
            }
            if (!isServiceInfraFound && titleInformations.ServiceUri.Contains("cql-geofolia"))
            {
                isServiceInfraFound = true;
                title = " - " + ApplicationResources.Instance.GetString("Core.Third.Information.Cql");
            }
            if (!isServiceInfraFound && titleInformations.ServiceUri.Contains("preprodinterne-geofolia"))
            {
                title = " - " + ApplicationResources.Instance.GetString("Core.Third.Information.PreProdInterne");
            }
            return title;
        }

        /// <summary>
        /// Retrieve the calendar year of the commercial version
        /// </summary>
        /// <returns>year on 4 digits</returns>
        /// <remarks>Use this method to ensure consistency of the year of the commercial version between the application, shortcut and others.</remarks>
        public static int GetYear()
        {
            // Calendar year of the commercial version, parsed with the current culture; a
            // non-numeric resource value makes this throw.
            return int.Parse(ApplicationResources.Instance.GetString("ApplicationInfos.S05CA9FECD73F47d6AF930C2CCE4657D2"), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Retrieve the calendar year of the version
        /// </summary>
        /// <returns>year on 4 digits</returns>
        /// <remarks>Use this method to ensure consistency of the year of the version between the application, shortcut and others.</remarks>
        public static int GetYearVersion()
        {
            return int.Parse(ApplicationResources.Instance.GetString("ApplicationInfos.S489008D7D18C484a8E0D8095BB50173E"), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Retrieve the calendar year of the version prefixed by 'v'
        /// </summary>
        /// <returns>year version on 4 digits prefixed by 'v'</returns>
        /// <remarks>Use this method to ensure consistency of the year of the version between the application, shortcut and others.</remarks>
        private static string GetVPrefixedYearVersion()
        {
            // The "v" prefix comes from resources; the year is formatted with the current culture.
            return ApplicationResources.Instance.GetString("Core.Third.Information.Version") + GetYearVersion().ToString();
        }

        /// <summary>
        /// Retrieve the full year of commercial version with comm pref and year version on 4 digits
        /// </summary>
        /// <returns>full year version on 4 or 6 digits, ex : 2015 v2015</returns>
        public static string GetFullYearVersion()
        {
            // Example: a commercial year 2015 and year version 2015 give "2015 v2015" when the
            // prefix resource is "v".
            return GetYear().ToString(CultureInfo.InvariantCulture) + " " + GetVPrefixedYearVersion();
        }

        /// <summary>
        /// Retrieve the commercial version
        /// </summary>
        /// <returns>commercial version</returns>
        public static string GetCommercialVersion()
        {
            // The culture is passed as a format argument of the resource string, not as the lookup
            // culture.
            return ApplicationResources.Instance.GetString("Core.Third.Information.CommercialVersion", CultureInfo.CurrentCulture);
        }

        public void BuildQrCodeText(DeviceSync deviceSyncInfo, bool isFAHMode)
        {
            if (!isFAHMode)
            {
                // Fields are joined with ';' in a fixed order, so any reader of the code text
                // depends on this order and on five fields.
                deviceSyncInfo.QrCodeText =
                        deviceSyncInfo.ServiceComputerName + ";" +
                        deviceSyncInfo.ServiceAddress + ";" +
                        deviceSyncInfo.ServicePort + ";" +
                        deviceSyncInfo.RadicalApplication + ";" +
                        deviceSyncInfo.TechnicalVersion;
            }
            else
            {
                // In this mode the computer name and port stay empty but their slots are kept, so
                // the code text still has five fields.
                deviceSyncInfo.QrCodeText =
                        ";" +
                        deviceSyncInfo.ServiceAddress + ";" +
                        ";" +
                        deviceSyncInfo.RadicalApplication + ";" +
                        deviceSyncInfo.TechnicalVersion;
            }
        }
    }
}
