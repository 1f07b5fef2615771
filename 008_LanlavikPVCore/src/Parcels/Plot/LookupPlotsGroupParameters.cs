using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Filter values supplied by the caller of the plot-group lookup.
    /// </summary>
    public class LookupPlotsGroupParameters
    {
        #region Properties

        /// <summary>
        /// Obtient ou définit les identifiants des exploitations.
        /// </summary>
        public List<Guid> FarmIds { get; set; }

        /// <summary>
        /// Obtient ou définit les identifiants des campagnes.
        /// </summary>
        public List<Guid> HarvestYearIds { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du groupe d'exploitation.
        /// </summary>
        public Guid FarmGroupId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'espèce botanique.
        /// </summary>
        public int? BotanicalSpeciesId { get; set; }

        /// <summary>
        /// Obtient ou définit un booléen qui indique si les parcelles doivent avoir la même espèce botanique.
        /// </summary>
        public bool MustHaveSameBotanicalSpecies { get; set; }

        #endregion Properties
    }
}
