using Lanlavik.PV.Common.Import;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        /// <summary>
        /// Recognises the plots by their map object: a plot whose label is the label of a recognised map object of the
        /// import is the business object of that map object (Validated); a plot with no such map object is
        /// PartialValidated, as the spelling recognition leaves a plot it finds nothing for. Validated plots stay as
        /// they are.
        /// </summary>
        /// <param name="plots">The plots to recognise</param>
        /// <param name="mapObjects">The recognised map objects of the import</param>
        /// <returns>The plots</returns>
        public static BusinessResult<List<PlotRecognition>> PlotsRecognitionGeo(List<PlotRecognition> plots, List<MapObjectRecognition> mapObjects)
        {
            ParameterHelper.CheckNullParameter(plots, "plots");

            foreach (PlotRecognition plot in plots.Where(plot => plot.State != RecognitionState.Validated))
            {
                MapObjectRecognition mapObject = mapObjects?.FirstOrDefault(item => item.BusinessId.HasValue && item.BusinessId != Guid.Empty
                    && string.Equals(item.AssociationLabel, plot.AssociationLabel, StringComparison.OrdinalIgnoreCase));
                if (mapObject != null)
                {
                    plot.PlotId = mapObject.BusinessId;
                    plot.AssociationId = Guid.NewGuid();
                    plot.State = RecognitionState.Validated;
                }
                else if (plot.State != RecognitionState.Ambiguous)
                {
                    plot.State = RecognitionState.PartialValidated;
                }
            }

            return new BusinessResult<List<PlotRecognition>> { Value = plots };
        }
    }
}
