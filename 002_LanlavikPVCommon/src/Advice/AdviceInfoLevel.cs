namespace Lanlavik.PV.Common.Advice
{
    /// <summary>Parts of an advice read besides its row.</summary>
    [System.Flags] public enum AdviceInfoLevel
    {
        None = 0,
        Basic = 1,
        Fertilization = 2,
        Pasture = 4,
        SpeciesInfo = 8,
        PreviousHarvestYear = 16,
        Light = Basic,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Advice = 32,
        All = 64,
        LightLoading = 128,
        WithAll = 256,
        /// <summary>The advice's row alone (the spreading unit module checks which farms' advices are open).</summary>
        AdviceOnly = None,
        /// <summary>The spreading plan tool's name of the same: the advice's row alone, whose message it shows.</summary>
        OnlyMessageLabel = None,
        /// <summary>The fertilizing load test's name of the advices' simple load (Basic).</summary>
        SimpleAdviceModel = Basic
    }
}
