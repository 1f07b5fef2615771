using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.Tfi
{
    public static class MinistryTfiHelper
    {
        #region interface web -> local
        /// <summary>
        /// Copye les données du résultat d'un TFI envoyé à sune action de support d'apport
        /// </summary>
        /// <param name="dest">L'action de support d'apport (local).</param>
        /// <param name="src">Le résultat d'une demande de TFI.</param>
        public static void CopyWebResult(GlobalTfi dest, MinistrySignedTfiTreatment src)
        {
            dest.ActionSupportSupplyTfi.DigitalSignature = src.DigitalSignature;
            // The state is set whatever the content of the result.
            dest.ActionSupportSupplyTfi.TfiComputedStateId = 3; // BackOffice

            // Without a treatment only the signature and state are copied and earlier values are
            // kept.
            if (src.MinistryTfiTreatment != null)
            {
                dest.ActionSupportSupplyTfi.TfiId = src.Id;
                dest.ActionSupportSupplyTfi.ComputedValue = src.MinistryTfiTreatment.Tfi;
                dest.ActionSupportSupplyTfi.ReferentialDose = src.MinistryTfiTreatment.ReferenceDose;

                // Optional references overwrite local codes only when present.
                if (src.MinistryTfiTreatment.Segment != null)
                    dest.ActionSupportSupplyTfi.SegmentCode = src.MinistryTfiTreatment.Segment.Id;

                if (src.MinistryTfiTreatment.UnitDoseReference != null)
                    dest.ActionSupportSupplyTfi.UnitCode = src.MinistryTfiTreatment.UnitDoseReference.Id;

                if (src.MinistryTfiTreatment.Warning != null)
                    dest.ActionSupportSupplyTfi.WarningCode = src.MinistryTfiTreatment.Warning.Id;
            }
        }
        #endregion

        #region methode de récupération d'informations GlobalTfi
        /// <summary>
        /// Obtient la liste des identifiants possibles d'une action consommatrice de phyto (justificatif).
        /// </summary>
        /// <returns>List des identifiants possibles d'une action consommatrice de phyto (justificatif).</returns>
        public static List<Int32> GetManagedActionStatusIds()
        {
            // Only completed and lost actions are managed.
            return new List<Int32>
            {
                // Justifié
                Int32.Parse(EnumHelper.GetDataValue(ActionStatuses.Completed), CultureInfo.InvariantCulture),
                // Non réalisé - Perte
                Int32.Parse(EnumHelper.GetDataValue(ActionStatuses.Lost), CultureInfo.InvariantCulture),
            };
        }
        #endregion
    }
}
