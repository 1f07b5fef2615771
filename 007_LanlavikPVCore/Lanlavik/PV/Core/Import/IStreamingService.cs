/*
 * Declares three unrelated streaming operations: loading an import/export converter, deleting
 * phyto uses and loading cadastral plots as JSON. Each one has its own parameter and response type
 * from the streaming model, and none uses BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Contrat du service StreamingService
    /// </summary>
    public interface IStreamingService
    {
        ResponseConverter LoadIEConverter(ConverterParameters converterParameters);

        PVStreamResponse DeletePhytoUses(PVStreamParameters param);

        /// <summary>
        /// The cadastral plots come back inside a StreamResponse, and the only hint at the payload
        /// format is the JSON in the method name.
        /// </summary>
        StreamResponse LoadCadastralPlotsJSONFromREA(StreamingPrimitivesParameters streamingParameters);
    }
}
