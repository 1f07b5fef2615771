using System.Collections.Generic;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>The recognition's access to the outside crop code service (SOAP): the crops of an import recognised by their OFAG code.</summary>
    public interface IRecognitionSoapAdapter
    {
        /// <summary>Recognises the given crops by their OFAG code and returns them.</summary>
        List<CropRecognition> RecognizeCropsByOFAGCode(List<CropRecognition> crops);
    }
}
