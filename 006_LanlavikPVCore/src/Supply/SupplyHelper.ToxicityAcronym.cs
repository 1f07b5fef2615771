using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Supply
{
    public static partial class SupplyHelper
    {
        /// <summary>
        /// The acronym a toxicity class is printed as: the danger symbol letters of the older labelling (C, E, F, F+,
        /// N, O, T, T+, Xi, Xn), the GHS pictogram codes of the newer one (GHS01 to GHS09); empty for none.
        /// </summary>
        public static string GetToxicityAcronym(Toxicities toxicity)
        {
            switch (toxicity)
            {
                case Toxicities.OldCorrosive: return "C";
                case Toxicities.OldExplosive: return "E";
                case Toxicities.OldFlammable: return "F";
                case Toxicities.OldXFlammable: return "F+";
                case Toxicities.OldDangerous: return "N";
                case Toxicities.OldOxidizing: return "O";
                case Toxicities.OldToxic: return "T";
                case Toxicities.OldVeryToxic: return "T+";
                case Toxicities.OldIrritant: return "Xi";
                case Toxicities.OldHarmful: return "Xn";
                case Toxicities.Explosive: return "GHS01";
                case Toxicities.Flammable: return "GHS02";
                case Toxicities.Oxidizing: return "GHS03";
                case Toxicities.Gas: return "GHS04";
                case Toxicities.Corrosive: return "GHS05";
                case Toxicities.Toxic: return "GHS06";
                case Toxicities.Irritant: return "GHS07";
                case Toxicities.HealthHazard: return "GHS08";
                case Toxicities.AquaticEnvironmentHazard: return "GHS09";
                default: return string.Empty;
            }
        }
    }
}
