/*
 * Links an imported crop label to an optional business id, with the crop's codes in several coding
 * schemes, its name, its species, and whether it is referential.
 */
using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported crop label and the crop it stands for (Guid.Empty: none chosen).</summary>
    public class CropRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public string BotanicalSpeciesEDICode { get; set; }

        public string BotanicalSpeciesName { get; set; }

        public string Code { get; set; }

        public string CodePAC { get; set; }

        public string CodeRN { get; set; }

        public string EDISowingPeriodCode { get; set; }

        public string EDISpeciesQualifierCode { get; set; }

        /// <summary>
        /// The only non-nullable value here, false unless set.
        /// </summary>
        public bool IsReferential { get; set; }

        public string Name { get; set; }

        public string OFAGCode { get; set; }

        public string SIEXCode { get; set; }
    }
}
