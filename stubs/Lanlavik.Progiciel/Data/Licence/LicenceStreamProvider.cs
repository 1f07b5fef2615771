// Stand-in for the maker's framework delegate Lanlavik.Progiciel.Data.Licence.LicenceStreamProvider: how InstalledLicenceProvider fetches a licence file.
using System;
using System.IO;
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Data.Licence
{
    public delegate Stream LicenceStreamProvider(string clientId, int domainId, string applicationName, out string dateOfLastUse,
                                                 out DateTime systemDate, out bool updated, out byte[] usedVolumes, out BusinessResult br);
}
