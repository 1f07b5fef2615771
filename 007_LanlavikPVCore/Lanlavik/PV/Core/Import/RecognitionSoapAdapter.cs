using System.Collections.Generic;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// The recognition's adapter to the OFAG crop code service. Neither that SOAP service nor its client is in the
    /// first commit, and no outside address is called here: the adapter stands in for it as a service that knows no
    /// code. Each crop is returned as it came (its crop id and state unchanged), so the rows stay to be recognised
    /// by the user.
    /// </summary>
    public class RecognitionSoapAdapter : IRecognitionSoapAdapter
    {
        public List<CropRecognition> RecognizeCropsByOFAGCode(List<CropRecognition> crops)
        {
            return crops ?? new List<CropRecognition>();
        }
    }
}
