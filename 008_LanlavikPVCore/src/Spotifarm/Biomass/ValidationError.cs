using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    public sealed record ValidationError
    {
        public ValidationError(string resourceKey, IEnumerable<(Guid, string)> invalidPlots)
        {
            ResourceKey = resourceKey;
            // Copies the plots into a new set, so a repeated (Id, label) pair is kept once, while
            // the same Id with another label stays as two entries.
            InvalidPlots = [.. invalidPlots];
        }

        /// <summary>
        /// Ressource à utiliser pour construire le message d'erreur affiché dans la popup d'avertissement
        /// </summary>
        public string ResourceKey { get; }

        /// <summary>
        /// Liste des ilots de culture dont le calage bloque l'export bassin-déblai
        /// <list type="bullet">
        ///     <item><description> Guid : Id de la parcelle</description></item>
        ///     <item><description> string : Libellé / Titre de la parcelle (N°Groupe - Nom Culture - Précédent - Bas.x Prod.y)</description></item>
        /// </list>
        /// </summary>
        public HashSet<(Guid, string)> InvalidPlots { get; }
    }
}
