namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>How a vine plot is protected against frost (the kinds the planted-grape lookup offers; numbers chosen).</summary>
    public enum FrostProtectionKind
    {
        None = 0,
        NoProtection = 1,
        Thermal = 2,
        FanCandle = 3,
        Diesel = 4,
        DieselAdditif = 5,
        Old = 6,
        FondsDeBaseCandlesCandillsLampies = 7,
        FondsDeBaseDieselAdditifs = 8,
        FondsDeBaseGazBrulots = 9,
        FondsDeBaseElectiquesGenerateursDAirChaud = 10,
        FondsDeBaseAspersion = 11,
        Helicopters = 12
    }
}
