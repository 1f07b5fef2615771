using System;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Contient les informations d'une action
    /// </summary>
    public class ActionTableData
    {
        #region Properties

        /// <summary>
        /// Obtient ou définit l'identifiant de l'action
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du domaine de l'action
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du status de l'action.
        /// </summary>
        public int ActionStatusId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'année culturale.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'opération.
        /// </summary>
        public Guid OperationId { get; set; }

        /// <summary>
        /// Obtient ou définit la date de début
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Obtient ou définit la durée de l'action
        /// </summary>
        public int? Duration { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du groupe de parcelles de la ferme
        /// </summary>     
        public Guid FarmGroupId { get; set; }

        /// <summary>
        /// Obtient ou définit le commentaire
        /// </summary>
        public string MotivationComment { get; set; }

        /// <summary>
        /// Obtient ou définit le commentaire
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Obtient ou définit la visibilité de l'action
        /// </summary>
        public short? IsVisible { get; set; }

        /// <summary>
        /// Obtient ou définit la date de fin
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de la motivation
        /// </summary>
        public Guid? MotivationId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du conseil
        /// </summary>
        public Guid? AdviceId { get; set; }

        /// <summary>
        /// Obtient ou définit l'heure de début
        /// </summary>
        public int? StartTime { get; set; }

        /// <summary>
        /// Obtient ou définit l'heure de fin
        /// </summary>
        public int? FinishTime { get; set; }

        /// <summary>
        /// Obtient ou définit le volume de la dissolution
        /// </summary>
        public decimal DrenchVolume { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du mode d'enfouissement
        /// </summary>      
        public Guid? BurryingModeId { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du délai d'enfouissement
        /// </summary>
        public Guid? BurryingDelayId { get; set; }

        /// <summary>
        /// Obtient l'identifiant de l'efficacité
        /// </summary>
        public int? EfficiencyId { get; internal set; }

        /// <summary>
        /// Obtient ou définit un boolean si l'action vient de PRECONISATION
        /// </summary>
        public short IsBellatroPreco { get; set; }

        /// <summary>
        /// Obtient ou définit la dernière date de modification
        /// </summary>
        public DateTime? LastModificationUTCDate { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant du prestataire agronome.
        /// </summary>
        public Guid? AgronomistThirdId { get; set; }

        /// <summary>
        /// Obtient ou définit la justification agronomique.
        /// </summary>
        public string AgronomicJustification { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de l'origine de l'action (PRODUCTEUR ou PRECONISATION)
        /// </summary>
        public int? ActionOriginId { get; set; }

        /// <summary>
        /// Identifiant de la personne ayant modifié l'action en dernier
        /// </summary>
        public Guid? LastUserModificationUserId { get; set; }

        /// <summary>
        /// Date de dernière modification de l'action par un utilisateur
        /// </summary>
        public DateTime? LastUserModificationUTCDate { get; set; }

        /// <summary>
        /// Si renseignée, l'action doit être exclue du diagnostic phyto.
        /// </summary>
        public short IsDiagPhytoExcluded { get; set; }

        /// <summary>
        /// Identifiant de l'utilisateur qui a exclu l'action du diag phyto.
        /// </summary>
        public Guid? DiagPhytoExcludedUserId { get; set; }

        /// <summary>
        /// Date d'exclusion de l'action du diag phyto.
        /// </summary>
        public DateTime? DiagPhytoExcludedDate { get; set; }

        #endregion
    }
}
