using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>The parts of an action whose linked data a synchronisation message tells of (an action's operation,
    /// motivation, burying, supplies, assignment, equipment, cultivations, harvest years, delivery thirds, harvest units,
    /// characteristics).</summary>
    [Flags]
    public enum ActionParts
    {
        None = 0,
        Operation = 1,
        Motivation = 2,
        BurryingMode = 4,
        BurryingDelay = 8,
        Supply = 16,
        Affectation = 32,
        Equipments = 64,
        Cultivations = 128,
        HarvestYears = 256,
        DeliveryThirds = 512,
        HarvestUnits = 1024,
        Characteristics = 2048
    }
}
