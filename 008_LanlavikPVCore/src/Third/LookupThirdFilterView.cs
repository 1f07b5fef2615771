using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Filtre pour LookupThirdView
    /// </summary>
    public class LookupThirdFilterView : LookupFilterBaseView<LookupThirdFilter, Guid>
    {
        #region Propriétés
        /// <summary>
        /// Propriété public permettant de savoir si le tiers est un exploitant.
        /// </summary>
        public short IsFarmer
        {
            get
            {
                // Returns 1 when the IsFarmer flag is set in FarmLaborKinds and 0 otherwise, so
                // the value can bind to a short-typed control.
                short isFarmer = (short)(((FarmLaborKinds & FarmLaborKinds.IsFarmer) == FarmLaborKinds.IsFarmer) ? 1 : 0);

                return isFarmer;
            }
            set
            {
                // Only 0 and 1 change the flag; any other value leaves FarmLaborKinds unchanged.
                if(value == 0)
                    FarmLaborKinds = FarmLaborKinds & ~FarmLaborKinds.IsFarmer;

                if(value == 1)
                    FarmLaborKinds = FarmLaborKinds | FarmLaborKinds.IsFarmer;
            }
        }

        /// <summary>
        /// Propriété public permettant de savoir si le tiers est un OP.
        /// </summary>
        public short IsPermanent
        {
            get
            {
                // Returns 1 when the IsPermanent flag is set in FarmLaborKinds and 0 otherwise.
                short isPermanent = (short)(((FarmLaborKinds & FarmLaborKinds.IsPermanent) == FarmLaborKinds.IsPermanent) ? 1 : 0);

                return isPermanent;
            }
            set
            {
                // Only 0 and 1 change the flag; any other value is ignored.
                if(value == 0)
                    FarmLaborKinds = FarmLaborKinds & ~FarmLaborKinds.IsPermanent;

                if(value == 1)
                    FarmLaborKinds = FarmLaborKinds | FarmLaborKinds.IsPermanent;
            }
        }

        /// <summary>
        /// Propriété public permettant de savoir si le tiers est un OC.
        /// </summary>
        public short IsCasual
        {
            get
            {
                // Returns 1 when the IsCasual flag is set in FarmLaborKinds and 0 otherwise.
                short isCasual = (short)(((FarmLaborKinds & FarmLaborKinds.IsCasual) == FarmLaborKinds.IsCasual) ? 1 : 0);

                return isCasual;
            }
            set
            {
                // Only 0 and 1 change the flag; any other value is ignored.
                if(value == 0)
                    FarmLaborKinds = FarmLaborKinds & ~FarmLaborKinds.IsCasual;

                if(value == 1)
                    FarmLaborKinds = FarmLaborKinds | FarmLaborKinds.IsCasual;
            }
        }

        /// <summary>
        /// Propriété public permettant de savoir si le tiers est un prestataire.
        /// </summary>
        public short IsWorkProvider
        {
            // Unlike the other kind properties, this value is stored on its own and is not linked
            // to FarmLaborKinds.
            get;
            set;
        }

        /// <summary>
        /// Propriété public permettant de savoir si le tiers est un Autre.
        /// </summary>
        public short IsOther
        {
            get
            {
                // Returns 1 when the IsOther flag is set in FarmLaborKinds and 0 otherwise.
                short isOther = (short)(((FarmLaborKinds & FarmLaborKinds.IsOther) == FarmLaborKinds.IsOther) ? 1 : 0);

                return isOther;
            }
            set
            {
                // Only 0 and 1 change the flag; any other value is ignored.
                if(value == 0)
                    FarmLaborKinds = FarmLaborKinds & ~FarmLaborKinds.IsOther;
                if(value == 1)
                    FarmLaborKinds = FarmLaborKinds | FarmLaborKinds.IsOther;
            }
        }

        /// <summary>
        /// Identifiant du Groupe Tiers
        /// </summary>
        public Guid FarmGroupId
        {
            get
            {
                // Single group identifier, compared during cache matching. Group filtering of the
                // list itself is done through FarmGroupIds.
                return this.GetValue(FarmGroupIdProperty);
            }
            set
            {
                this.SetValue(FarmGroupIdProperty, value);
            }
        }

        /// <summary>
        /// Liste des Identifiants du Groupe Tiers
        /// </summary>
        public IList<Guid> FarmGroupIds
        {
            get
            {
                // A null list disables group filtering. Thirds with no group pass even when a list
                // is given.
                return this.GetValue(FarmGroupIdsProperty);
            }
            set
            {
                this.SetValue(FarmGroupIdsProperty, value);
            }
        }

        /// <summary>
        /// Mode "Phase Exploitation"
        /// </summary>
        public bool? FarmerMode
        {
            get
            {
                return this.GetValue(FarmerModeProperty);
            }
            set
            {
                this.SetValue(FarmerModeProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la Liaison Agriculteur
        /// </summary>
        public IList<Guid> AffectedThirds
        {
            get
            {
                // Thirds whose ids are in this list are hidden from the list, except the current
                // third and the "None" entry.
                return this.GetValue(AffectedThirdsProperty);
            }
            set
            {
                this.SetValue(AffectedThirdsProperty, value);
            }
        }

        /// <summary>
        /// Identifiant du tiers courant
        /// </summary>
        public Guid CurrentThirdId
        {
            get
            {
                // This third is always shown, even when it fails the other filters, so an existing
                // selection stays visible.
                return this.GetValue(CurrentThirdIdProperty);
            }
            set
            {
                this.SetValue(CurrentThirdIdProperty, value);
            }
        }

        /// <summary>
        /// Filtre sur les catégories de tiers a charger.
        /// </summary>
        public ThirdCategories ThirdCategories
        {
            get
            {
                // #608.
                return this.GetValue(ThirdCategoriesProperty);
            }
            set
            {
                this.SetValue(ThirdCategoriesProperty, value);
            }
        }

        /// <summary>
        /// Filtre sur la date de début d'action
        /// </summary>
        public DateTime? ActionStartingDate
        {
            get
            {
                // #307.
                return this.GetValue(ActionStartingDateProperty);
            }
            set
            {
                this.SetValue(ActionStartingDateProperty, value);
            }
        }

        /// <summary>
        /// Filtre sur la date de fin d'action
        /// </summary>
        public DateTime? ActionEndingDate
        {
            get
            {
                // #307.
                return this.GetValue(ActionEndingDateProperty);
            }
            set
            {
                this.SetValue(ActionEndingDateProperty, value);
            }
        }

        /// <summary>
        /// Filtre sur les articles utilisés dans une action
        /// </summary>
        public bool? UsedActionOnly
        {
            get
            {
                // Pour récupérer les tiers utilisés
                return this.GetValue(UsedActionOnlyProperty);
            }
            set
            {
                this.SetValue(UsedActionOnlyProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de l'année culturale
        /// </summary>
        public Guid HarvestYearId
        {
            get
            {
                return this.GetValue(HarvestYearIdProperty);
            }
            set
            {
                this.SetValue(HarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// Contenu du filtre de Type de Tiers sur la base d'une combobox.
        /// </summary>
        public FarmLaborKinds FarmLaborKinds
        {
            get
            {
                // #634.
                return this.GetValue(FarmLaborKindsProperty);
            }
            set
            {
                this.SetValue(FarmLaborKindsProperty, value);
            }
        }

        /// <summary>
        /// Permet de préciser les types d'intrants à afficher.
        /// </summary>
        public InputKinds InputKind
        {
            get
            {
                // Not used by the display filters, and cleared before caching.
                return this.GetValue(InputKindProperty);
            }
            set
            {
                this.SetValue(InputKindProperty, value);
            }
        }

        /// <summary>
        /// Détermine si le composant de recherche est affiché
        /// </summary>
        public bool? IsFilterShown
        {
            get
            {
                return this.GetValue(IsFilterShownProperty);
            }
            set
            {
                this.SetValue(IsFilterShownProperty, value);
            }
        }

        /// <summary>
        /// Identifiant de la team de tiers.
        /// </summary>
        public Guid? FarmLaborTeamId
        {
            get
            {
                // Paired with FarmLaborIds, which holds the members of the team that are allowed
                // to appear in the list.
                return this.GetValue(FarmLaborTeamIdProperty);
            }
            set
            {
                this.SetValue(FarmLaborTeamIdProperty, value);
            }
        }

        /// <summary>
        /// Liste des identifiants des tiers à afficher.
        /// </summary>
        public HashSet<Guid> FarmLaborIds
        {
            get
            {
                // Read by the provider only when HasFarmLaborTeamFilter is set on the filter.
                return this.GetValue(FarmLaborIdsProperty);
            }
            set
            {
                this.SetValue(FarmLaborIdsProperty, value);
            }
        }

        /// <summary>
        /// Valeur déterminant si on cache le footer d'ajout "Ajouter un nouveau tiers".
        /// </summary>
        public bool? HideAddFooter
        {
            get
            {
                return this.GetValue(HideAddFooterProperty);
            }
            set
            {
                this.SetValue(HideAddFooterProperty, value);
            }
        }
        #endregion

        #region Membres
        /// <summary>
        /// Lien de l'instance avec la vue.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupThirdFilter, LookupThirdFilterView> LookupThirdFilterViewInstance =
            new EntityInstanceProperty<LookupThirdFilter, LookupThirdFilterView>();

        /// <summary>
        /// Lien vers l'identifiant du groupe de la propriété
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid> FarmGroupIdProperty = new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid>("FarmGroupId");

        /// <summary>
        /// Lien vers la liste des identifiants des groupes des tiers
        /// </summary>
        public static readonly EntityListPrimitiveProperty<LookupThirdFilter, LookupThirdFilterView, Guid> FarmGroupIdsProperty = new EntityListPrimitiveProperty<LookupThirdFilter, LookupThirdFilterView, Guid>("FarmGroupIds");

        /// <summary>
        /// Lien vers le Mode "Phase Exploitation
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?> FarmerModeProperty = new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?>("FarmerMode");

        /// <summary>
        /// Lien vers la liste des identifiants des tiers liés à un agriculteur
        /// </summary>
        public static readonly EntityListPrimitiveProperty<LookupThirdFilter, LookupThirdFilterView, Guid> AffectedThirdsProperty = new
            EntityListPrimitiveProperty<LookupThirdFilter, LookupThirdFilterView, Guid>("AffectedThirds");

        /// <summary>
        /// Id du tiers courant.
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid> CurrentThirdIdProperty =
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid>("CurrentThirdId");

        /// <summary>
        /// Permet de filtrer sur les catégories de tiers à charger .
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, ThirdCategories> ThirdCategoriesProperty
            // #608.
            = new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, ThirdCategories>("ThirdCategories");

        /// <summary>
        /// Filtre sur la date de début d'action
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, DateTime?> ActionStartingDateProperty =
             // #307.
             new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, DateTime?>("ActionStartingDate");

        /// <summary>
        /// Filtre sur la date de fin d'action
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, DateTime?> ActionEndingDateProperty =
            // #307.
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, DateTime?>("ActionEndingDate");

        /// <summary>
        /// Filtre sur les articles utilisés dans une action
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?> UsedActionOnlyProperty =
            // Pour récupérer les articles utilisés
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?>("UsedActionOnly");

        /// <summary>
        /// Filtre sur L'année culturale
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid> HarvestYearIdProperty =
            // #136.
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid>("HarvestYearId");

        /// <summary>
        /// Permet de préciser les types de tiers aà afficher.
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, FarmLaborKinds> FarmLaborKindsProperty =
            // #634.
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, FarmLaborKinds>("FarmLaborKinds");

        /// <summary>
        /// Permet de préciser les types d'intrants à afficher.
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, InputKinds> InputKindProperty = new
            EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, InputKinds>("InputKind");

        /// <summary>
        /// Permet de définir si le composant est affiché ou non.
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?> IsFilterShownProperty =
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?>("IsFilterShown");

        /// <summary>
        /// Identifiant de la team de tiers.
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid?> FarmLaborTeamIdProperty =
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, Guid?>("FarmLaborTeamId");

        /// <summary>
        /// Liste des identifiants des tiers à afficher.
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, HashSet<Guid>> FarmLaborIdsProperty =
           new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, HashSet<Guid>>("FarmLaborIds");

        /// <summary>
        /// Valeur déterminant si on cache le footer d'ajout "Ajouter un nouveau tiers".
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?> HideAddFooterProperty =
            new EntityValueProperty<LookupThirdFilter, LookupThirdFilterView, bool?>("HideAddFooter");
        #endregion
    }
}
