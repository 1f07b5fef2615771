using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// What is being done to actions, as a flag set: the server adds the recalculated actions when Add is set and updates
    /// them when Update is set (both: added, then updated). The modes in which the server saves recalculated actions that
    /// already exist (Calc, Execution, UpdatePlots) carry the Update bit; the modal modes ADD, UPDATE, DUPLICATE are the
    /// AddAction, UpdateAction and DuplicateAction bits. The numbers are not in the first commit: they are chosen here.
    /// </summary>
    [Flags]
    public enum ActionModes
    {
        None = 0,
        Add = 1,
        Update = 2,
        Duplicate = 4,
        Create = 8,
        Modify = 16,
        Calc = 32 | Update,
        Execution = 64 | Update,
        UpdatePlots = 128 | Update,
        Static = 256,
        SimulateMultiPlot = 512,
        NewSupplyById = 1024,
        AutomaticCoefficientCalc = 2048,
        WorkSheetOfDrawUp = 4096,
        SupplyMethodologyCalculation = 8192,
        FertiPlotRecalculation = 16384,
        AddAction = 32768,
        UpdateAction = 65536,
        DuplicateAction = 131072,
        Compute = 262144,
        Reset = 524288,
        Modification = 1048576,
        FromProdFact = 2097152,
        ADD = AddAction,
        UPDATE = UpdateAction,
        DUPLICATE = DuplicateAction
    }
}
