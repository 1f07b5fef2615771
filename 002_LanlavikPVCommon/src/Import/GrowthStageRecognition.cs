using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported GrowthStage label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class GrowthStageRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string BotanicalSpeciesCode { get; set; }

        public string Code { get; set; }

        public Guid? Id { get; set; }
    }
}
