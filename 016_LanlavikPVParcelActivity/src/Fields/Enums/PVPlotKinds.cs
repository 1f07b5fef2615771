namespace Lanlavik.PV.ParcelActivity.Fields.Enums;

/// <summary>
/// The values are powers of two after Undefined, so they can be combined as flags; a new kind needs
/// the next free bit, 32.
/// </summary>
public enum PVPlotKinds
{
    /// <summary>
    /// Indéfini
    /// </summary>
    Undefined = 0,
    /// <summary>
    /// Principale
    /// </summary>
    Main = 1,
    /// <summary>
    /// Secondaire
    /// </summary>
    Secondary = 2,
    /// <summary>
    /// Précédent Sous semis
    /// </summary>
    PreviousUndersown = 4,
    /// <summary>
    /// Prochain Sous semis
    /// </summary>
    NextUndersown = 8,

    /// <summary>
    /// Trace
    /// </summary>
    Trace = 16,
}
