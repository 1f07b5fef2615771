// Stand-in for the maker's framework class Lanlavik.Progiciel.Startup.DomainsProvider: the domains a client may open,
// read from the client settings file (array "Domains" of { DomainId, DataSetLabel, ClientId, VersionBase }) and kept
// until the cache is invalidated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Lanlavik.Configuration;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.Progiciel.Startup
{
    public class DomainsProvider
    {
        private List<(string ClientId, DomainContextInformation Domain)> _domains;

        public void InvalidateDomainsCache()
        {
            _domains = null;
        }

        public IEnumerable<DomainContextInformation> GetApplicationDomainsList(string clientId, ApplicationDescription application, out BusinessResult br)
        {
            br = new BusinessResult();
            if (_domains == null)
            {
                _domains = new List<(string, DomainContextInformation)>();
                JsonElement settings = SetupParameters.ReadSettings(SetupParameters.SettingsFile);
                if (settings.TryGetProperty("Domains", out JsonElement domains))
                {
                    foreach (JsonElement item in domains.EnumerateArray())
                    {
                        var domain = new DomainContextInformation
                        {
                            DomainId = item.GetProperty("DomainId").GetInt32(),
                            DataSetLabel = item.TryGetProperty("DataSetLabel", out JsonElement label) ? label.GetString() : null,
                            DomainLocation = new DomainLocation
                            {
                                VersionBase = item.TryGetProperty("VersionBase", out JsonElement version) ? version.GetString() : application?.VersionBaseMax
                            }
                        };
                        domain.DomainLocation.DomainId = domain.DomainId;
                        domain.DomainLocation.DataSetLabel = domain.DataSetLabel;
                        domain.ClientId = item.TryGetProperty("ClientId", out JsonElement client) ? client.GetString() : null;
                        _domains.Add((domain.ClientId, domain));
                    }
                }
            }

            List<DomainContextInformation> result = _domains
                .Where(d => d.ClientId == null || string.Equals(d.ClientId, clientId, StringComparison.OrdinalIgnoreCase))
                .Select(d => d.Domain)
                .ToList();
            if (result.Count == 0)
                br.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.DomainsNotFound, BusinessViolationLevel.Error, "Startup.Errors.DomainsNotFound");
            return result;
        }
    }
}
