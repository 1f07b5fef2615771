namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A crop vegetative stage as the mobile synchronisation JSON carries it.</summary>
    public class JsonCropVegetativeStage
    {
        public string CropId { get; set; }

        public string VegetativeStageId { get; set; }
    }
}
