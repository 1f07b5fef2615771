#region Imports

using System;

#endregion Imports

namespace Lanlavik.PV.ParcelActivity.Fields.Entities
{
    /// <summary>
    /// DTO de l'objet métier Plantation viticole en lecture
    /// </summary>
    public class FieldPlantedGrapeGetDTO
    {
        #region Properties

        /// <summary>
        /// Identification de la plantation viticole
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Identification de la parcelle
        /// </summary>
        public Guid FieldId { get; set; }

        /// <summary>
        /// Porte-greffe
        /// </summary>
        public string RootStock { get; set; }

        /// <summary>
        /// Identifiant de l'appellation (déprécié)
        /// </summary>
        public string Appelation { get; set; }

        /// <summary>
        /// Libellé de l'appellation 
        /// </summary>
        public string AppelationClaim { get; set; }

        /// <summary>
        /// Type de taille
        /// </summary>
        public int? CutKind { get; set; }

        /// <summary>
        /// Name de type de taille
        /// </summary>
        public string CutKindName { get; set; }

        /// <summary>
        /// Type de mode de conduite
        /// </summary>
        public int? TrellisingKind { get; set; }

        /// <summary>
        /// Name de type de mode de conduite
        /// </summary>
        public string TrellisingKindName { get; set; }

        /// <summary>
        /// Surface pour ce type de culture viticole en Ha
        /// </summary>
        public decimal Surface { get; set; }

        /// <summary>
        /// Date de plantation
        /// </summary>
        public DateTime? SowingDate { get; set; }

        /// <summary>
        /// Date d'arrachage
        /// </summary>
        public DateTime? SnatchingDate { get; set; }

        /// <summary>
        /// Nombre de pieds de vigne réellement mesuré
        /// </summary>
        public int? RealVineFeetNumber { get; set; }

        /// <summary>
        /// Nombre de pieds de vigne mort
        /// </summary>
        public int? DeadVineFeetNumber { get; set; }

        /// <summary>
        /// Nombre de pieds de vigne théorique
        /// </summary>
        public int? TheoreticalFeetNumber { get; set; }

        /// <summary>
        /// Densité : Nombre de pieds / Ha
        /// </summary>
        public int? Density { get; set; }

        /// <summary>
        /// Espacement entre pieds
        /// </summary>
        public int? SpaceBetweenFeet { get; set; }

        /// <summary>
        /// Espacement entre rangs
        /// </summary>
        public int? GapBetweenRows { get; set; }

        #endregion Properties
    }
}
