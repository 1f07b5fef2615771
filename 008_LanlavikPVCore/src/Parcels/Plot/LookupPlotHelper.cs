using B = Lanlavik.ApplicationResources;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Classe qui contient les méthodes nécessaires à la modale de sélection des parcelles.
    /// </summary>
    public static class LookupPlotHelper
    {
        /// <summary>
        /// Génère la chaîne de caractères qui doit être utilisée dans les avertissements de modale.
        /// </summary>
        /// <param name="farmGroupResourceKind">La nature du regroupement d'exploitations de l'écran.</param>
        /// <param name="inputKind">Le type d'entrée.</param>
        /// <param name="showFarmGroupError">Faut-il afficher l'avertissement qui concerne les groupes d'exploitations sélectionnés.</param>
        /// <param name="showBotanicalSpeciesError">Faut-il afficher l'avertissement qui concerne les espèces botaniques sélectionnées.</param>
        /// <param name="showSurfaceUnitError">Faut-il afficher l'avertissement qui concerne les unité de surface sélectionnées.</param>
        /// <returns>La chaîne de caractère des messages.</returns>
        public static string ComputeSelectionWarning(Common.Right.FarmGroupResourceKind farmGroupResourceKind, Common.Lookup.InputKinds inputKind, bool showFarmGroupError, bool showBotanicalSpeciesError, bool showSurfaceUnitError)
        {
            // An empty result means no warning; callers treat a non-empty string as a blocking
            // error.
            string message = string.Empty;

            // Farm-group and surface-unit warnings apply only to selection input; the species
            // warning below applies to every input kind.
            if (inputKind == Common.Lookup.InputKinds.Selection)
            {
                if (showFarmGroupError)
                {
                    // Any other resource kind adds no farm-group text even when showFarmGroupError
                    // is true.
                    if (farmGroupResourceKind == Common.Right.FarmGroupResourceKind.Farm)
                    {
                        message += B.Instance.GetString("Core.Parcels.Plot.Message.PlotModalFarmError");
                    }
                    else if (farmGroupResourceKind == Common.Right.FarmGroupResourceKind.FarmGroup)
                    {
                        message += B.Instance.GetString("Core.Parcels.Plot.Message.PlotModalFarmGroupError");
                    }
                }

                if (showSurfaceUnitError)
                {
                    // Messages are joined with CRLF only between entries, so the result never
                    // starts with a line break.
                    if (!string.IsNullOrEmpty(message))
                    {
                        message += "\r\n";
                    }

                    // Toutes les parcelles sélectionnées n'ont pas la même unité de surface.
                    message += Common.ResourcesString.GetString("Core.Parcels.Plot.Message.PlotModalSurfaceUnitError");
                }
            }

            // Checked last so the species warning always comes after the other messages.
            if (showBotanicalSpeciesError)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message += "\r\n";
                }

                message += Common.ResourcesString.GetString("Core.Parcels.Plot.%Activity%.Message.PlotModalBotanicalSpeciesError");
            }

            return message;
        }
    }
}
