namespace Lanlavik.PV.Common.Analysis.IrrigationWater
{
    /// <summary>How the potassium of an irrigation water analysis is expressed (PV.IrrigationWaterAnalysis.PotassiumExpressionId, null for Undefined).</summary>
    public enum PotassiumExpression
    {
        Undefined = 0
    }
}
