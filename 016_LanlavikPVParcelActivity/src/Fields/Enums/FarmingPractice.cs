/*
 * Enumerates farming practices numbered from 1; NoTill and MulchBasedCropping carry Description
 * labels, Ploughing has none.
 */
using System.ComponentModel;

namespace Lanlavik.PV.ParcelActivity.Fields.Enums;

/// <summary>
/// Pratique Agricole
/// </summary>
public enum FarmingPractice
{
    Ploughing = 1,

    [Description("TCS")]
    NoTill = 2,

    [Description("MCC")]
    MulchBasedCropping = 3,
}
