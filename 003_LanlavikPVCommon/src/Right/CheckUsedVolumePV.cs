/*
 * Fills licence volume figures for the PV application from computed licence volumes.
 * CollectUsedVolumes maps each input volume code to a LicenceVolume key, asks ComputeRightService
 * for values of those keys, and writes the results back into the same UsedVolume objects with a
 * resource label. The monthly variant reuses it and ignores the month. The LanlaVik and IsCollab
 * flags, read from the installed licence in ServiceContext, decide which key the 'Utilisateurs'
 * code uses in both passes. ResetVolumes separately sends a null volume set for "IS-PV" to
 * DBLicenceProvider.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Data.Licence.CheckVolumes;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Common.Right
{
    public class CheckUsedVolumePV : CheckUsedVolumesBase, IManagedVolumeService
    {
        #region Method, Properties

        public static bool LanlaVik
        {
            get
            {
                // True for a Community client that is its own provider. Because ClientKind
                // differs, it is never true at the same time as IsCollab.
                return ServiceContext.Current.InstalledLicence.ClientKind == ClientKind.Community &&
                       ServiceContext.Current.InstalledLicence.ClientId ==
                       ServiceContext.Current.InstalledLicence.ProviderClientId;
            }
        }

        public static bool IsCollab
        {
            get
            {
                return ServiceContext.Current.InstalledLicence.ClientKind == ClientKind.Central &&
                       ServiceContext.Current.InstalledLicence.ClientId ==
                       ServiceContext.Current.InstalledLicence.ProviderClientId;
            }
        }
        #endregion Method, Properties

        #region CheckUsedVolumesBase Members

        public override BusinessResult CollectUsedVolumes(UsedVolumeCollection usedVolumes)
        {
            var result = new BusinessResult();
            // In Mobile organism mode, or with no input, the volumes are left untouched. The
            // returned result is never given violations anywhere in this method.
            if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Mobile ||
                usedVolumes.IsNullOrEmpty())
            {
                return result;
            }

            var requestedVolumes = MapRequestedVolumes(usedVolumes);
            if (requestedVolumes.IsNullOrEmpty())
            {
                return result;
            }

            var computed = ComputeRightService.GetLicenceVolumes(requestedVolumes);
            // When nothing is computed, the input volumes keep their previous values rather than
            // being set to zero.
            if (computed.IsNullOrEmpty())
            {
                return result;
            }

            UpdateUsedVolumes(usedVolumes, computed);
            return result;
        }

        private static HashSet<LicenceVolume> MapRequestedVolumes(UsedVolumeCollection usedVolumes)
        {
            // The HashSet removes duplicates, so several "Entreprises" entries produce one
            // Exploitation request. Codes other than the two cases are ignored here and left
            // unchanged later.
            var requestedVolumes = new HashSet<LicenceVolume>();
            foreach (var volume in usedVolumes)
            {
                switch (volume.Code)
                {
                    case "Utilisateurs":
                        // Users are counted as collaborators for IsCollab, as farm labour for
                        // LanlaVik, and not requested at all otherwise.
                        if (IsCollab)
                        {
                            requestedVolumes.Add(LicenceVolume.Collaborator);
                        }
                        else if (LanlaVik)
                        {
                            requestedVolumes.Add(LicenceVolume.Farm);
                        }

                        break;
                    case "Entreprises":
                        requestedVolumes.Add(LicenceVolume.Exploitation);

                        break;
                }
            }

            return requestedVolumes;
        }

        private static void UpdateUsedVolumes(UsedVolumeCollection volumes, Dictionary<LicenceVolume, double> computed)
        {
            foreach (var volume in volumes)
            {
                // Must use the same code and IsCollab/LanlaVik tests as MapRequestedVolumes so each
                // volume reads the key that was requested.
                switch (volume.Code)
                {
                    case "Utilisateurs":
                        if (IsCollab)
                        {
                            SetVolume(volume, "Common.Right.LicenceVolume.CollaborateursNumberLabel", computed, LicenceVolume.Collaborator);
                        }
                        else if (LanlaVik)
                        {
                            SetVolume(volume, "Common.Right.LicenceVolume.FarmLaborNumberLabel", computed, LicenceVolume.Farm);
                        }

                        break;
                    case "Entreprises":
                        SetVolume(volume, "Common.Right.LicenceVolume.ExploitationsNumberLabel", computed, LicenceVolume.Exploitation);

                        break;
                }
            }
        }

        private static void SetVolume(UsedVolume volume, string resourceId, Dictionary<LicenceVolume, double> computed, LicenceVolume key)
        {
            volume.ResourceId = resourceId;
            // A key missing from computed gives 0. With IsCollab and computed {Exploitation: 12},
            // "Utilisateurs" becomes 0 under the collaborators label and "Entreprises" becomes 12.
            volume.Value = computed.TryGetValue(key, out var computedValue) ? computedValue : 0;
        }

        public override BusinessResult CollectMonthlyUsedVolumes(DateTime month, UsedVolumeCollection usedVolumes)
        {
            // The month is not used, so monthly figures are the same as those from
            // CollectUsedVolumes.
            return CollectUsedVolumes(usedVolumes);
        }

        public BusinessResult ResetVolumes()
        {
            BusinessResult businessResult;
            DBLicenceProvider.SetUsedVolumes(ServiceContext.Current.ClientId, ServiceContext.Current.DomainId,
                "IS-PV", null, out businessResult);
            return businessResult;
        }
        #endregion CheckUsedVolumesBase Members
    }
}
