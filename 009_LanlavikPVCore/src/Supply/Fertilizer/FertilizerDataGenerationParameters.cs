using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.TestUtils;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
  /// <summary>
  /// Fertilizer data generation parameters
  /// </summary>
  public class FertilizerDataGenerationParameters : DataGenerationParameters<InputFertilizerModule, PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>
  {
    /// <summary>
    /// Get or set the supply data kinds 
    /// </summary>
    public SupplyDataKinds SupplyDataKinds { get; set; }
  }
}
