namespace Lanlavik.PV.Core.Analysis.IrrigationWater.Resources
{
    /// <summary>The resource keys of the messages of the irrigation water analysis screen.</summary>
    public static class Message
    {
        /// <summary>The analysis date is not given.</summary>
        public const string AnalysisDateRequired = "Core.Analysis.IrrigationWater.Message.AnalysisDateRequired";

        /// <summary>The collect date is not given.</summary>
        public const string CollectDateRequired = "Core.Analysis.IrrigationWater.Message.CollectDateRequired";

        /// <summary>The analysis name is not given.</summary>
        public const string AnalysisNameRequired = "Core.Analysis.IrrigationWater.Message.AnalysisNameRequired";

        /// <summary>The farm group is not given.</summary>
        public const string FarmGroupRequired = "Core.Analysis.IrrigationWater.Message.FarmGroupRequired";
    }
}
