namespace Lanlavik.PV.Common.Parcels.Plot;

/// <summary>
/// Kinds of field, with the values of the ParcelActivity API (flags); All combines every kind.
/// ZTHA is the legacy name of the trace kind; Customer, External and PPF are the legacy kinds the rules of 006 test.
/// </summary>
public enum PVPlotKinds
{
    Undefined = 0,
    Main = 1,
    Secondary = 2,
    PreviousUndersown = 4,
    NextUndersown = 8,
    Trace = 16,
    ZTHA = Trace,
    Customer = 32,
    External = 64,
    PPF = 128,
    All = Main | Secondary | PreviousUndersown | NextUndersown | Trace,
}
