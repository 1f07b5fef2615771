using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Collections;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.Specifications
{
    /// <summary>
    /// Supporte les paramètres d'association d'une spécification à des exploitations.
    /// </summary>
    public class AssociateFarmSpecificationSettings
    {
        #region Properties

        /// <summary>
        /// Obtient ou définit la liste des identifiants des spécifications.
        /// </summary>
        /// <value>
        /// La liste des identifiants des spécifications.
        /// </value>
        public List<Guid> SpecificationIds { get; set; }

        /// <summary>
        /// Obtient ou définit la liste des identifiants des exploitations.
        /// </summary>
        /// <value>
        /// La liste des identifiants des exploitations.
        /// </value>
        public List<Guid> FarmIds { get; set; }

        /// <summary>
        /// Obtient ou définit le bool d'assignation de la spécification sur toutes les exploitations.
        /// </summary>
        /// <value>
        /// <c>true</c> si l'assignation de la spécification sur toutes les exploitations ; sinon <c>false</c>.
        /// </value>
        public bool AllFarms { get; set; }

        /// <summary>
        /// Obtient ou définit l'identifiant de la campagne.
        /// </summary>
        /// <value>
        /// L'identifiant de la campagne.
        /// </value>
        public Guid HarvestYearId { get; set; }

        #endregion
    }

    /// <summary>
    /// Représente la vue des paramètres d'affectation des exploitations d'un plan d'épandage.
    /// </summary>
    /// <seealso cref="Lanlavik.Windows.Data.EntityViewBase&lt;Lanlavik.PV.Core.Third.Farm.Specifications.AssociateFarmSpecificationSettings&gt;" />
    public class AssociateFarmSpecificationSettingsView : EntityViewBase<AssociateFarmSpecificationSettings>
    {
        #region Fields

        /// <summary>
        /// L'instance de la vue des paramètres d'association.
        /// </summary>
        public static readonly EntityInstanceProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView> AssociateFarmSpecificationSettingsViewInstance =
            new EntityInstanceProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView>();

        /// <summary>
        /// Le champ lié à la propriété <see cref="SpecificationIds"/>.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, Guid> SpecificationIdsProperty =
            new EntityListPrimitiveProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, Guid>(nameof(SpecificationIds));

        /// <summary>
        /// Le champ lié à la propriété <see cref="FarmIds"/>.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, Guid> FarmIdsProperty =
            new EntityListPrimitiveProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, Guid>(nameof(FarmIds));

        /// <summary>
        /// Le champ lié à la propriété <see cref="AllFarms"/>.
        /// </summary>
        public static readonly EntityValueProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, bool> AllFarmsProperty =
            new EntityValueProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, bool>(nameof(AllFarms));

        /// <summary>
        /// Le champ lié à la propriété <see cref="HarvestYearId"/>.
        /// </summary>
        public static readonly EntityValueProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, Guid> HarvestYearIdProperty =
            new EntityValueProperty<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, Guid>(nameof(HarvestYearId));

        #endregion

        #region Properties

        /// <summary>
        /// Obtient ou définit la liste des identifiants des spécifications.
        /// </summary>
        /// <value>
        /// La liste des identifiants des spécifications.
        /// </value>
        public IList<Guid> SpecificationIds
        {
            get { return GetValue(SpecificationIdsProperty); }
            set { SetValue(SpecificationIdsProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit la liste des identifiants des exploitations.
        /// </summary>
        /// <value>
        /// La liste des identifiants des exploitations.
        /// </value>
        public IList<Guid> FarmIds
        {
            get { return GetValue(FarmIdsProperty); }
            set { SetValue(FarmIdsProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit le bool d'assignation de la spécification sur toutes les exploitations.
        /// </summary>
        /// <value>
        /// <c>true</c> si l'assignation de la spécification sur toutes les exploitations ; sinon <c>false</c>.
        /// </value>
        public bool AllFarms
        {
            get { return GetValue(AllFarmsProperty); }
            set { SetValue(AllFarmsProperty, value); }
        }

        /// <summary>
        /// Obtient ou définit l'identifiant de la campagne.
        /// </summary>
        /// <value>
        /// L'identifiant de la campagne.
        /// </value>
        public Guid HarvestYearId
        {
            get { return GetValue(HarvestYearIdProperty); }
            set { SetValue(HarvestYearIdProperty, value); }
        }

        #endregion

        /// <summary>
        /// Initialise la classe <see cref="AssociateFarmSpecificationSettingsView"/>.
        /// </summary>
        public AssociateFarmSpecificationSettingsView()
        {
            // Both the farm list and the "all farms" flag change the set of target farms, so
            // either change rechecks the selected specifications.
            FarmIdsProperty.ItemsChanged += FarmIdsProperty_ItemsChanged;
            AllFarmsProperty.Changed += AllFarmsProperty_Changed;
        }

        /// <summary>
        /// Gère la mise à jour de la liste des ids des exploitations.
        /// </summary>
        /// <param name="sender">Le déclencheur.</param>
        /// <param name="e">Le les données de l'événement.</param>
        private void FarmIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
        {
            RemoveIncompatibleSpecifications();
        }

        /// <summary>
        /// Gère la mise à jour de la props <see cref="AllFarms"/>.
        /// </summary>
        /// <param name="sender">Le déclencheur.</param>
        /// <param name="e">Le les données de l'événement.</param>
        private void AllFarmsProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<AssociateFarmSpecificationSettings, AssociateFarmSpecificationSettingsView, bool> e)
        {
            RemoveIncompatibleSpecifications();
        }

        /// <summary>
        /// Supprime les spécifications incompatible avec les exploitations.
        /// </summary>
        private void RemoveIncompatibleSpecifications()
        {
            // With no specification selected there is nothing to filter, and the farm and
            // specification queries are skipped.
            if (SpecificationIds.IsNullOrEmpty())
            {
                return;
            }

            // Only the distinct companies of the target farms matter for compatibility.
            var currentFarms = GetCurrentFarms().Select(item => item.CompanyId).Distinct().ToList();

            // Loads only the selected specifications, at grid level, to read each one's company.
            var lookupSpecificationFilter = new LookupSpecificationFilter { LoadingLevel = LoadingLevel.Grid, IdsToLoad = new HashSet<Guid>(SpecificationIds) };
            var businessResult = Module
                .InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description)
                .GetEntities(lookupSpecificationFilter);
            CheckBusinessResult(businessResult);

            var specificationsById = businessResult.Value.ToDictionary(item => item.Id);
            List<Guid> compatibleSpecificationIds;
            // With a single company, a specification is kept when it has no company or has that
            // same company. The GetValueOrDefault call makes a specification without a company
            // compare as equal.
            if (currentFarms.Count == 1)
            {
                Guid companyId = currentFarms[0];
                compatibleSpecificationIds = SpecificationIds.Where(id => specificationsById[id].CompanyId.GetValueOrDefault(companyId) == companyId).ToList();
            }
            else
            {
                // With zero companies or several, only specifications without a company are kept.
                compatibleSpecificationIds = SpecificationIds.Where(id => specificationsById[id].CompanyId == null).ToList();
            }

            // The property is reassigned only when something was removed, so an unchanged
            // selection does not raise a new change on the property.
            if (compatibleSpecificationIds.Count != SpecificationIds.Count)
            {
                SpecificationIds = compatibleSpecificationIds;
            }
        }

        /// <summary>
        /// Obtient les exploitations actuelles à associer.
        /// </summary>
        /// <returns>La liste des exploitations.</returns>
        public List<LookupFarm> GetCurrentFarms()
        {
            LookupFarmFilter farmFilter = new LookupFarmFilter();
            // The threshold is turned off so that every target farm is returned, even when "all
            // farms" is set.
            farmFilter.RespectThreshold = false;
            if (AllFarms)
            {
                farmFilter.LoadingLevel = LoadingLevel.Lookup;
            }
            else
            {
                farmFilter.LoadingLevel = LoadingLevel.Grid;
                // A null farm list becomes an explicit empty id set, so the filter always
                // restricts by ids when specific farms are chosen.
                if (FarmIds != null)
                {
                    farmFilter.IdsToLoad = new HashSet<Guid>(FarmIds);
                }
                else
                {
                    farmFilter.IdsToLoad = new HashSet<Guid>();
                }
            }

            var result = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(farmFilter);
            CheckBusinessResult(result);
            return result.Value;
        }

        /// <summary>
        /// Détermine si les paramètres permettent l'association des spécifications aux exploitations.
        /// </summary>
        /// <returns><c>true</c> si les données sont valides ; sinon <c>false</c>.</returns>
        public bool CanValidate()
        {
            if (SpecificationIds.IsNullOrEmpty())
            {
                return false;
            }

            // Validation needs at least one specification, plus either chosen farms or the "all
            // farms" flag. The harvest year is not checked here.
            if (FarmIds.IsNullOrEmpty() && !AllFarms)
            {
                return false;
            }

            return true;
        }
    }
}
