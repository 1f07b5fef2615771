using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    ///     Requête du document rapport IFT
    /// </summary>
    public class IFTReportingRequest : PlotSelectionWithActionReportingRequest
    {

        /// <inheritdoc />
        public override void InitIterationParametersDic()
        {
            //L'existance de l'itération action doit être nécessaire et suffisante pour exécuter la méthode de base
            base.InitIterationParametersDic();

            //Pour le calcul des indicateurs IFT, il faut forcer l'intégration automatique des couverts sous-semés.
            //On force artificellement l'intégration des couverts (s'il y en a) pour que les indicateurs soient calculables au global plot.
            IterationParametersBase iterationParametersBase;
            // Only acts when the base call registered the plot action iteration; otherwise the
            // dictionary is left as the base built it.
            if (IterationParametersDic.TryGetValue(PlotActionIterationRequest.StaticName, out iterationParametersBase))
            {
                // A new parameters object is built rather than mutating the existing one; status
                // and selection are carried over, only the undersown flag is forced to 1.
                var specificParams = new PlotActionIterationParameters
                {
                    ActionStatusIds = (iterationParametersBase as PlotActionIterationParameters).ActionStatusIds,
                    IsUndersownActionIncluded = 1,
                    SelectedIds = (iterationParametersBase as PlotActionIterationParameters).SelectedIds
                };
                // Remove then Add replaces the entry under the same key; Add alone would throw
                // because the key already exists.
                IterationParametersDic.Remove(PlotActionIterationRequest.StaticName);
                IterationParametersDic.Add(PlotActionIterationRequest.StaticName, specificParams);
            }
        }

    }
}
