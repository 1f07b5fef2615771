/*
 * Builds one SpotifarmPlotData per plot from biomass API responses, matching them by plot id. A
 * plot with no responses gets a NoResponseFromAPI error. Otherwise its responses are applied in
 * ascending DateBuild order, each setting an error, a winter exit weight or a winter entry weight.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.PV.Core.Spotifarm;

namespace Lanlavik.PV.Core.Spotifarm.Biomass.Api
{
    public static class SpotifarmBiomassMapper
    {
        public static List<SpotifarmPlotData> MapToSpotifarmData( IEnumerable<PlotData> plots, IEnumerable<BiomassApiResponse> apiResults )
        {
            // The output keeps the plots' order; apiResults is scanned again for every plot, and a
            // response matching no plot is ignored.
            return plots.Select( plotInfo =>
            {
                var apiResponses = apiResults.Where( c => c.PlotIdentity.Id == plotInfo.PlotId );
                return MapToSpotifarmData( plotInfo, apiResponses );
            } ).ToList();
        }

        static SpotifarmPlotData MapToSpotifarmData( PlotData plotInfo, IEnumerable<BiomassApiResponse> apiResponses )
        {
            var result = new SpotifarmPlotData( plotInfo.PlotId, plotInfo.Name );

            if( apiResponses == null || !apiResponses.Any() )
            {
                result.SetError( BiomassErrorCode.NoResponseFromAPI );
                return result;
            }

            var sortedResponses = apiResponses.OrderBy( r => r.DateBuild );
            foreach( var apiResponse in sortedResponses )
            {
                // A response with an error code sets that error, and its weight fields are not
                // read.
                if( apiResponse.ErrorCode.HasValue )
                {
                    result.SetError( apiResponse.ErrorCode );
                }
                else if( apiResponse.Type.HasValue )
                {
                    // A response with no Type, or with a Type but no AverageQuantity, changes
                    // nothing.
                    if( apiResponse.AverageQuantity.HasValue )
                    {
                        var weight = new BiomassWeight( apiResponse.AverageQuantity.Value, apiResponse.DateBuild );
                        if( apiResponse.Type.Value ) //Sortie d'hiver
                        {
                            result.SetWinterExitWeight( weight );
                        }
                        else
                        {
                            result.SetWinterEntryWeight( weight );
                        }
                    }
                }
            }

            return result;
        }
    }
}
