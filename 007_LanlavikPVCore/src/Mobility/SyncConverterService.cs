using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Version = System.Version;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Service pour les conversions de synchronisation pour la gestion des formats de PC
    /// </summary>
    public class SyncConverterService : ServiceBase, ISyncConverterService
    {
        /// <summary>
        /// Obtenir le convertisseur du format PC de la version MobileSynchroVersion
        /// </summary>
        /// <returns>Gestionnaire du format PC de la version MobileSynchroVersion</returns>
        public PCFormatConverterBase GetCurrentPCFormatConverter()
        {
            // Uses MobileSynchroVersion, while ConvertPCFormatInCurrentVersion uses
            // MobileSynchroMaxVersion.
            return GetPCFormatConverter(ConfigurationDeployment.ApplicationInformations.MobileSynchroVersion);
        }

        /// <summary>
        /// Obtenir le convertisseur du format PC de la version MobileSynchroMaxVersion
        /// </summary>
        /// <returns>Gestionnaire du format PC de la version MobileSynchroMaxVersion</returns>
        public PCFormatConverterBase GetCurrentPCFormatConverterBellatro360()
        {
            return GetPCFormatConverter(ConfigurationDeployment.ApplicationInformations.MobileSynchroMaxVersion);
        }

        /// <summary>
        /// Obtenir le convertisseur du format PC d'une version donnée
        /// </summary>
        /// <param name="pcFormatversion">Version du format PC pour laquelle on veut le convertisseur</param>
        /// <returns>Gestionnaire du format PC de version pcFormatversion</returns>
        private PCFormatConverterBase GetPCFormatConverter(string pcFormatversion)
        {
            // new Version throws on a null or badly formed string, for example "abc"; "2.1" parses
            // to major 2, minor 1.
            Version version = new Version(pcFormatversion);
            // Only types in this assembly are scanned, and the scan repeats on every call.
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                // The attribute lookup includes inherited attributes.
                PCFormatVersionAttribute pcFormatVersionAttribute = type.GetCustomAttribute<PCFormatVersionAttribute>(true);
                // CompareTo treats missing parts as lower, so "2.1" and "2.1.0" give different
                // versions and do not match.
                if (pcFormatVersionAttribute != null && pcFormatVersionAttribute.Value.CompareTo(version) == 0)
                {
                    // The first matching type in GetTypes order wins. It needs a public
                    // parameterless constructor and must derive from PCFormatConverterBase, or the
                    // cast fails.
                    return (PCFormatConverterBase)Activator.CreateInstance(type);
                }
            }

            // Null means no converter carries this exact version; callers dereference the result
            // without checking.
            return null;
        }

        /// <summary>
        /// Convertir le format PC dans la version actuelle
        /// </summary>
        /// <param name="originVersion">Version de origine du format PC à convertir</param>
        /// <param name="data">Le format PC à convertir</param>
        /// <param name="parameters">Paramètres de conversion</param>
        /// <param name="isConverted">Booléen qui indique si le format est converti</param>
        /// <returns>Résultat de l'opération contenant le format converti</returns>
        public BusinessResult<string> ConvertPCFormatInCurrentVersion(string originVersion, string data, object parameters, out bool isConverted)
        {
            // The conversion target is the MobileSynchroMaxVersion converter, not the
            // MobileSynchroVersion one.
            return GetCurrentPCFormatConverterBellatro360().TryConvert(originVersion, data, parameters, out isConverted);
        }
        
        /// <summary>
        /// Récupérer la liste des objets synchronisés entre la version donnée et la dernière
        /// </summary>
        /// <param name="version">Version du format PC</param>
        /// <returns>La liste des objets synchronisés s'il y en a, null s'il ny a pas de convertisseur, une liste vide s'il n ny a pas d'objets synchronisés</returns>
        public List<SyncConcept> GetSyncConcepts(string version)
        {
            List<SyncConcept> syncConcepts = null;
            BusinessResult<CanConvertPCFormatResult> canConvertResult;
            PCFormatConverterBase converter = GetCurrentPCFormatConverter();

            canConvertResult = converter.CanConvert(version);
            // Parsed after CanConvert, so a malformed version string throws here.
            Version v = new Version(version);
            // On failure the method returns null, the same as NoConvert.
            if (canConvertResult.IsSuccess)
            {
                switch (canConvertResult.Value)
                {
                    case CanConvertPCFormatResult.None:
                        // An empty list means conversion succeeds but no concept is synchronised.
                        syncConcepts = new List<SyncConcept>();
                        break;
                    case CanConvertPCFormatResult.NoConvert:
                        syncConcepts = null;
                        break;
                    case CanConvertPCFormatResult.Convert:
                        List<SyncConcept> syncConceptsToAdd;

                        syncConcepts = new List<SyncConcept>();
                        // Walks back from the current converter through PreviousConverter. It
                        // collects concepts of each newer format and stops before the converter
                        // whose version equals v. Example: current 3.0, v 1.0 collects from 3.0
                        // and 2.0. If v is never reached, the loop ends at the end of the chain.
                        while (converter != null && converter.PCFormatVersion != v) //Format d'avant
                        {
                            syncConceptsToAdd = converter.SyncConcepts;
                            if (syncConceptsToAdd != null && syncConceptsToAdd.Any())
                            {
                                syncConcepts.AddRange(syncConceptsToAdd);
                            }
                            converter = converter.PreviousConverter;
                        }

                        // A concept listed by several converters appears once, in first-seen
                        // order, from newest to oldest.
                        syncConcepts = syncConcepts.Distinct().ToList();
                        break;
                    default:
                        break;
                }
            }

            return syncConcepts;
        }
    }
}
