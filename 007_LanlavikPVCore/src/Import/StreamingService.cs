/*
 * Streaming service for import and export work. It passes converter loading and updating to
 * ConverterDalService, deletes the phyto uses listed in an uploaded text stream, and returns
 * cadastral plot JSON for a farm from the SIEX service. The JSON path first resolves the farm's
 * farmer Ids, then their active farm labors, then a farmers identification string built by the
 * injected ISiexRule. It stops with an error and an empty stream if the farmer Ids or that string
 * come up empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using IServiceBase = Lanlavik.ServiceModel.IServiceBase;
using StreamResponse = Lanlavik.ServiceModel.Streaming.StreamResponse;
using ServiceBase = Lanlavik.ServiceModel.ServiceBase;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.SIEX;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.SIEX;

namespace Lanlavik.PV.Core.Import
{
    public class StreamingService : ServiceBase, IStreamingService
    {
        private readonly ISiexRule _siexRule;

        /// <summary>
        /// The parameterless constructor supplies a SiexRule; the other one lets callers inject a
        /// different ISiexRule.
        /// </summary>
        public StreamingService()
            : this(new SiexRule())
        {

        }

        public StreamingService(ISiexRule siexRule)
        {
            _siexRule = siexRule;
        }

        public ResponseConverter LoadIEConverter(ConverterParameters converterParameters)
        {
            return new ConverterDalService().LoadIEConverters(converterParameters);
        }

        public static BusinessResult UpdateIEConverter(List<Lanlavik.PV.Common.Import.DllConverter> updateConverters)
        {
            return new ConverterDalService().UpdateIEConverters(updateConverters);
        }

        /// <summary>
        /// Reads every line before deleting anything, groups phyto-use Ids by agriplot, and calls
        /// PhytoDalService.DeletePhytoUses once per agriplot. DeletedCount sums the counts of the
        /// successful calls, while every call's result is merged into Br. Disposing the reader also
        /// closes param.InStream.
        /// </summary>
        public PVStreamResponse DeletePhytoUses(PVStreamParameters param)
        {
            var response = new PVStreamResponse { Br = new BusinessResult(), DeletedCount = 0 };

            var phytoUsesToDelete = new Dictionary<Guid, List<Guid>>();

            using (var stream = new StreamReader(param.InStream))
            {
                while (!stream.EndOfStream)
                {
                    //Each line of the file stores a phyto use Id and an agriplot Id
                    string line = stream.ReadLine();
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    // Each line is split on single spaces into a phyto-use Guid and an agriplot
                    // Guid. A line with one token, or a token that is not a Guid, throws and ends
                    // the call with nothing deleted. Lines "P1 A", "P2 A", "P3 B" give {A: [P1,
                    // P2], B: [P3]} and two DAL calls.
                    string[] parameters = line.Split(' ');
                    Guid phytoUseId = new Guid(parameters[0]);
                    Guid agriplotId = new Guid(parameters[1]);
                    if (phytoUsesToDelete.ContainsKey(agriplotId))
                    {
                        phytoUsesToDelete[agriplotId].Add(phytoUseId);
                    }
                    else
                    {
                        phytoUsesToDelete.Add(agriplotId, new List<Guid> { phytoUseId });
                    }
                }

                // An empty or blank-only stream returns DeletedCount 0 with an empty result.
                if (phytoUsesToDelete.IsNullOrEmpty())
                {
                    return response;
                }

                foreach (var dccSource in phytoUsesToDelete)
                {
                    var result = PhytoDalService.DeletePhytoUses(dccSource.Value, dccSource.Key);

                    if (result.IsSuccess)
                    {
                        response.DeletedCount += result.Value;
                    }

                    response.Br.Merge(result);
                }
            }

            return response;
        }

        public StreamResponse LoadCadastralPlotsJSONFromREA(StreamingPrimitivesParameters streamingParameters)
        {
            StreamResponse response = new StreamResponse
            {
                Br = new BusinessResult()
            };

            // GuidParameters is the farm Id: it selects the farmers here and filters the farm
            // labors below.
            List<Guid> farmersId = FarmDalService.GetFarmFarmerIds(streamingParameters.GuidParameters);
            if(farmersId.IsNullOrEmpty())
            {
                response.Br.AddError(BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXFarmerIdNotFound");
                response.Stream = new MemoryStream();
                return response;
            }

            var farmLaborFilter = new FarmLaborFilter();
            farmLaborFilter.LoadingLevel = LoadingLevel.ActiveOnly;
            farmLaborFilter.FarmLaborInfoLevels = FarmLaborInfoLevels.Complete;
            farmLaborFilter.DefaultFilterSettings = new DefaultFilterSettings
            {
                FarmIds = new List<Guid> { streamingParameters.GuidParameters }
            };

            // Only active labors with complete info are loaded; errors from this load land in
            // response.Br but do not stop the call.
            List<FarmLabor> farmLaborsIds = new FarmLaborDalService().LoadFarmLabors(farmLaborFilter, farmersId, response.Br).ToList();
            string farmersIdentification = _siexRule.GetFarmersIdentification(farmLaborsIds);
            if(farmersIdentification.IsNullOrEmpty())
            {
                response.Br.AddError(BusinessErrorKindsPV.SiexAPIError.SIEXAPIHasError, "Core.SIEX.SIEXAPIMessages.SIEXFarmerIdNotFound");
                response.Stream = new MemoryStream();
                return response;
            }

            SIEXIEService siexIE = new SIEXIEService();
            BusinessResult<string> loadTempResult = siexIE.LoadCadastralPlotsJSONFromREA(farmersIdentification, streamingParameters.GuidParameters);

            response.Br.Merge(loadTempResult);

            // Stream is assigned only when the SIEX call succeeded with a value; the JSON text is
            // encoded as UTF-8.
            if (loadTempResult.IsSuccessAndNotNull)
            {
                MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(loadTempResult.Value));
                memoryStream.Position = 0;
                response.Stream = memoryStream;
            }

            return response;
        }
    }
}
