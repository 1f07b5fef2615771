using System;

namespace Lanlavik.PV.Wanaka;

/// <summary>
/// Objet décrivant les statuts de l'etat des changements des ordres wanaka
/// </summary>
[Flags]
public enum WanakaOrderFieldChangeStatus
{
    /// <summary>
    /// 000 : Aucun changement
    /// </summary>
    NoChanges = 0,

    /// <summary>
    /// 001 : Modification de la parcelle
    /// </summary>
    FieldModified = 0b_0001,

    /// <summary>
    /// 010 : Modification de l' action
    /// </summary>

    ActionModified = 0b_0010
}
