/*
 * Bundles every PER synthesis input in one object: the crop synthesis, the lists for animals,
 * effluent stocks, norm crops, fodder, fertilizers and methanation, the spreading technique data
 * and the farm-level settings.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>Everything the PER synthesis loads for one farm and harvest year before computing the cockpit.</summary>
    public class PERSynthesisDataSet
    {
        public OFAGCropSynthesis OFAGData { get; set; }

        /// <summary>
        /// Each list and object here stays null until assigned, because the class creates none of
        /// them.
        /// </summary>
        public List<PERSynthesisAnimalItem> AnimalData { get; set; }

        public List<PERSynthesisEffluentStock> Effluents { get; set; }

        public List<PERSynthesisNormCrop> NormCrops { get; set; }

        public List<PERSynthesisFodder> FodderData { get; set; }

        public List<PERSynthesisFertilizer> Fertilizers { get; set; }

        public PERSynthesisTechEpand TechEpandData { get; set; }

        public PERSynthesisFarmPER FarmPER { get; set; }

        public List<PERSynthesisMethanation> Methanation { get; set; }
    }
}
