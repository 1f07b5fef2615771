/*
 * Turns a Toxicities flag value into an ordered list of localized hazard labels for display. The
 * single method picks one of two label families by comparing the value with Toxicities.Explosive.
 * It then tests each flag of that family in a fixed order and fetches each matching label from
 * ApplicationResources.Instance by resource key. Nothing is shared between calls, and each call
 * builds a new list.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Helper for Supply
    /// </summary>
    public static partial class SupplyHelper
    {
        /// <summary>
        /// Get toxicity synthese from supply
        /// </summary>
        /// <param name="toxicities">enum toxicity of supply</param>
        /// <returns>human string from enum</returns>
        public static IList<string> GetToxicitySynthesis(Toxicities toxicities)
        {
            // The list is new on every call, so callers may change it; its order follows the order
            // of the checks below, not the numeric order of the flags.
            var result = new List<string>();

            // None yields an empty list rather than null, so callers can enumerate the result
            // without a null check.
            if (toxicities == Toxicities.None)
            {
                return result;
            }

            // The enum comparison uses the underlying numeric value. Anything numerically below
            // Explosive is read only against the Old* family, and anything at or above it only
            // against the newer family, so Old* bits that come alongside a newer flag are not
            // reported.
            if (toxicities < Toxicities.Explosive)
            {
                // Each test needs every bit of the flag to be set, so a flag made of several bits
                // matches only when all of them are present, not just one.
                if ((toxicities & Toxicities.OldCorrosive) == Toxicities.OldCorrosive)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldCorrosive"));
                }

                if ((toxicities & Toxicities.OldExplosive) == Toxicities.OldExplosive)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldExplosive"));
                }

                if ((toxicities & Toxicities.OldFlammable) == Toxicities.OldFlammable)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldFlammable"));
                }

                if ((toxicities & Toxicities.OldXFlammable) == Toxicities.OldXFlammable)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldExtraFlammable"));
                }

                if ((toxicities & Toxicities.OldDangerous) == Toxicities.OldDangerous)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldDangerous"));
                }

                if ((toxicities & Toxicities.OldOxidizing) == Toxicities.OldOxidizing)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldOxidizer"));
                }

                if ((toxicities & Toxicities.OldToxic) == Toxicities.OldToxic)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldToxic"));
                }

                if ((toxicities & Toxicities.OldVeryToxic) == Toxicities.OldVeryToxic)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldVeryToxic"));
                }

                if ((toxicities & Toxicities.OldIrritant) == Toxicities.OldIrritant)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldIrritant"));
                }

                if ((toxicities & Toxicities.OldHarmful) == Toxicities.OldHarmful)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOldHarmful"));
                }
            }
            else
            {
                // For example, Explosive combined with Toxic reaches this branch and yields the
                // Explosive label and then the Toxic label, in that order; none of the Old* checks
                // above run.
                if ((toxicities & Toxicities.Explosive) == Toxicities.Explosive)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityExplosive"));
                }

                if ((toxicities & Toxicities.Flammable) == Toxicities.Flammable)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityFlammable"));
                }

                if ((toxicities & Toxicities.Oxidizing) == Toxicities.Oxidizing)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityOxiding"));
                }

                if ((toxicities & Toxicities.Gas) == Toxicities.Gas)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityGas"));
                }

                if ((toxicities & Toxicities.Corrosive) == Toxicities.Corrosive)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityCorrosive"));
                }

                if ((toxicities & Toxicities.Toxic) == Toxicities.Toxic)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityToxic"));
                }

                if ((toxicities & Toxicities.Irritant) == Toxicities.Irritant)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityIrritant"));
                }

                if ((toxicities & Toxicities.HealthHazard) == Toxicities.HealthHazard)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityHealthHazard"));
                }

                if ((toxicities & Toxicities.AquaticEnvironmentHazard) == Toxicities.AquaticEnvironmentHazard)
                {
                    result.Add(ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.ToxicityAquaticEnvironmentHazard"));
                }
            }

            // A value that matches no flag of its family also reaches here, and the list comes
            // back empty.
            return result;
        }
    }
}
