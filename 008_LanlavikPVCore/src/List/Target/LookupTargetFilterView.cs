using System;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Classe représentant un LookupTargetFilterView.
    /// </summary>
    public class LookupTargetFilterView : EntityViewBase<LookupTargetFilter>
    {
        #region Propriétés

        /// <summary>
        /// Filtre de cible
        /// </summary>
        public static readonly EntityInstanceProperty<LookupTargetFilter, LookupTargetFilterView> LookupTargetFilterViewInstance = new EntityInstanceProperty<LookupTargetFilter, LookupTargetFilterView>();

        /// <summary>
        /// Pseudo-champ IsWeeds
        /// </summary>
        public static readonly ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean> IsWeedsProperty = new ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean>("IsWeeds");

        /// <summary>
        /// Pseudo-champ IsDiseases
        /// </summary>
        public static readonly ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean> IsDiseasesProperty = new ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean>("IsDiseases");

        /// <summary>
        /// Pseudo-champ IsPests
        /// </summary>
        public static readonly ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean> IsPestsProperty = new ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean>("IsPests");

        /// <summary>
        /// Pseudo-champ IsOthers
        /// </summary>
        public static readonly ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean> IsOthersProperty = new ViewValueProperty<LookupTargetFilter, LookupTargetFilterView, Boolean>("IsOthers");
        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur de <see cref="LookupTargetFilterView"/>
        /// </summary>
        public LookupTargetFilterView()
        {
            // Appel de l'initialiseur de l'instance de fiche dont les propriétés en lecture doivent être initialisées
            LookupTargetFilterViewInstance.Initialized += LookupTargetFilterViewInstance_Initialized;
        }

        #endregion

        #region Méthodes sur les évènements

        /// <summary>
        /// Méthode de gestion de l'évènement Initialized.
        /// </summary>
        private void LookupTargetFilterViewInstance_Initialized(Object sender, EntityInstancePropertyInitializedEventArgs<LookupTargetFilter, LookupTargetFilterView> e)
        {
            // Initialization driven by the caller keeps the values it set; only other triggers
            // apply the defaults below.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.CallerInitialization)
            {
                return;
            }

            // A zero or negative kind id means no current kind, so all four families are ticked
            // and no family is excluded by default.
            if (Entity.CurrentTargetKindId <=0)
            {
                // These four flags are the whole set of families; a new family would also need a
                // default here.
                IsWeeds = true;
                IsPests = true;
                IsDiseases = true;
                IsOthers = true;
            }
        }

        #endregion

        #region Propriétés

        #region Pseudo-champs
        /// <summary>
        /// Obtient ou définit la valeur du pseudo-champ IsWeeds
        /// </summary>
        public Boolean IsWeeds
        {
            get
            {
                // Value is held by the view property system, so bindings see changes made through
                // SetValue.
                return GetValue(IsWeedsProperty);
            }
            set
            {
                // Setting through SetValue rather than a field keeps change notification for bound
                // controls.
                SetValue(IsWeedsProperty, value);
            }
        }

        /// <summary>
        /// Obtient ou définit la valeur du pseudo-champ IsDiseases
        /// </summary>
        public Boolean IsDiseases
        {
            get
            {
                return GetValue(IsDiseasesProperty);
            }
            set
            {
                SetValue(IsDiseasesProperty, value);
            }
        }

        /// <summary>
        /// Obtient ou définit la valeur du pseudo-champ IsPests
        /// </summary>
        public Boolean IsPests
        {
            get
            {
                return GetValue(IsPestsProperty);
            }
            set
            {
                SetValue(IsPestsProperty, value);
            }
        }

        /// <summary>
        /// Obtient ou définit la valeur du pseudo-champ IsOthers
        /// </summary>
        public Boolean IsOthers
        {
            get
            {
                return GetValue(IsOthersProperty);
            }
            set
            {
                SetValue(IsOthersProperty, value);
            }
        }

        #endregion


        #endregion
    }
}
