using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.TestUtils
{
    /// <summary>
    /// Class de paramètres du helper de génération de données
    /// </summary>
    /// <typeparam name="TModule">Type du module</typeparam>
    /// <typeparam name="TEntity">Type de l'enité</typeparam>
    /// <typeparam name="TEntityView">Type de la vue de l'entité</typeparam>
    public class DataGenerationParameters<TModule, TEntity, TEntityView>
        where TModule : UIListModule<TEntity, TEntityView>, IPVModule
        where TEntity : class
        where TEntityView : ViewBase<TEntity>
    {
        /// <summary>
        /// Module sur leque on exécute le helper
        /// </summary>
        public TModule Module { get; set; }

        /// <summary>
        /// Paramètres des test unitaires
        /// </summary>
        public UnitTestBase UnitTestBase { get; set; }

        /// <summary>
        /// Nombre d'entité à générer
        /// </summary>
        public int EntitiesCount { get; set; }

        /// <summary>
        /// Numéro de l'entité actuellement en generation
        /// </summary>
        public int CurrentEntityNumber { get; set; }

        /// <summary>
        /// Caractérise si il faut attendre le believable human response time selon les parametres de meadev.ini avant et apres chargement
        /// </summary>
        public bool IsThinkTimeApplying { get; set; }

        /// <summary>
        /// Caractérise si il faut charger la saisie suivant le module.
        /// A passer à Faux seulement si la saisie est déja faite au préalable.
        /// </summary>
        public bool AreEntitiesLoading { get; set; }

        /// <summary>
        /// Caractérise si il faut définir un filtre par défaut
        /// </summary>
        public bool IsDefaultFilterSettingsInitializing { get; set; }

        /// <summary>
        /// This is the zero-based index of the addition in progress. AddEntities sets it before
        /// each call to InitializeAddingView.
        /// </summary>
        public int Iteration { get; set; }

        /// <summary>
        /// This is the pause length in milliseconds for the fixed-time ApplyThinkTime overload.
        /// </summary>
        public int ThinkTime { get; set; }

        /// <summary>
        /// UserNumber is not read by the helper. Farm group selection uses
        /// UnitTestBase.CurrentUserId instead.
        /// </summary>
        public int UserNumber { get; set; }

        /// <summary>
        /// Identifiant de la compagne pour générer des éléments spécifiques à cet année
        /// </summary>
        public int? HarvestYearId { get; set; }

        public List<Guid> Ids { get; set; }
    }
}
