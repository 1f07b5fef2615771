/*
 * Declares the sync converter contract: two getters return PCFormatConverterBase instances,
 * ConvertPCFormatInCurrentVersion takes data with a named origin version and sets an out
 * isConverted flag, and GetSyncConcepts lists concepts for a version string.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Contrat du service SyncConverterService
    /// </summary>
    public interface ISyncConverterService
    {
        PCFormatConverterBase GetCurrentPCFormatConverter();

        PCFormatConverterBase GetCurrentPCFormatConverterBellatro360();

        BusinessResult<string> ConvertPCFormatInCurrentVersion(string originVersion, string data, object parameters, out bool isConverted);

        List<SyncConcept> GetSyncConcepts(string version);
    }
}
