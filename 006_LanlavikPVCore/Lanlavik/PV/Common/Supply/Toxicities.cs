using System;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Hazards of a phyto product (flags): the former hazard symbols first, then the current pictograms (Explosive and above).</summary>
    [Flags]
    public enum Toxicities
    {
        None = 0,
        OldCorrosive = 1,
        OldExplosive = 2,
        OldFlammable = 4,
        OldXFlammable = 8,
        OldDangerous = 16,
        OldOxidizing = 32,
        OldToxic = 64,
        OldVeryToxic = 128,
        OldIrritant = 256,
        OldHarmful = 512,
        Explosive = 1024,
        Flammable = 2048,
        Oxidizing = 4096,
        Gas = 8192,
        Corrosive = 16384,
        Toxic = 32768,
        Irritant = 65536,
        HealthHazard = 131072,
        AquaticEnvironmentHazard = 262144,
        Nothing = None,
        // The names the device sync gives the empty value: never sent as a hazard.
        Undefined = None,
        UNKNOWN = None,
        // The supply screens' French names: the former symbols (Comburant, Corrosif, DangereuxPourEnv, ExtremementInflammable,
        // FacilementInflammable, Nocif, Toxique, TresToxique) and the CLP (SGH) pictograms.
        Comburant = OldOxidizing,
        ComburantCLP = Oxidizing,
        Corrosif = OldCorrosive,
        CorrosifCLP = Corrosive,
        DangereuxPourEnv = OldDangerous,
        ExplosifCLP = Explosive,
        ExplosifSGH = Explosive,
        ExtremementInflammable = OldXFlammable,
        FacilementInflammable = OldFlammable,
        GazCLP = Gas,
        InflammableCLP = Flammable,
        IrritantCLP = Irritant,
        MilAquatiqueCLP = AquaticEnvironmentHazard,
        Nocif = OldHarmful,
        SantePayCLP = HealthHazard,
        ToxicCLP = Toxic,
        Toxique = OldToxic,
        TresToxique = OldVeryToxic
    }
}
