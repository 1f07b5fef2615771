/*
 * Presents a farm search filter as a view whose criteria are each stored through a static
 * descriptor and accessed with GetValue and SetValue. The match mode drives two behaviours. A
 * handler registered in the static constructor clears the harvest year when the mode becomes
 * StartsWith, and HarvestYearRightType, declared as depending on ContainsKind, returns Read for
 * StartsWith and Write for any other mode. Nested settings are reached through a reference
 * descriptor to FarmFilterSettingsView, exposed without a setter.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third.Farm.FarmBusinessFilter
{
    /// <summary>
    /// The filter classes
    /// </summary>
    public class FarmFilterView : FilterBaseView<FarmFilter>
    {
        /// <summary>
        /// Static field initializers run before this body, so ContainsKindProperty already exists
        /// when the handler is attached; the lambda forwards to the instance in e.EntityView
        /// because a static constructor has no instance of its own.
        /// </summary>
        static FarmFilterView()
        {
            // Subscribed once so every change of the match mode, from the UI or from code, runs
            // the harvest-year reset below on the view concerned.
            ContainsKindProperty.Changed += (sender, e) => e.EntityView.ContainsKindProperty_Changed(sender, e);
        }

        /// <summary>
        /// Only e.CurrentValue is checked: any other mode leaves HarvestYearId as it is, and
        /// leaving StartsWith does not restore a year that was cleared.
        /// </summary>
        private void ContainsKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmFilter, FarmFilterView, ContainsOperatorKind> e)
        {
            if (e.CurrentValue == ContainsOperatorKind.StartsWith)
            {
                // Si on change la recherche en recherche "commence par", on vide les années de récolte à nulle (00000000-0000-0000-0000-000000000000) 
                //pour éviter d'avoir des dossiers pour une année de récolte qui ne contient pas d'enregistrement associé
                HarvestYearId = Guid.Empty;
            }
        }

        /// <summary>
        /// Spécifie le droit en lecture quand il s'agit d'une recherche "commence par", en écriture sinon
        /// </summary>
        [DependOn("ContainsKind")]
        public RightType HarvestYearRightType
        {
            get
            {
                // Computed on each read from ContainsKind with no stored value. For example,
                // setting ContainsKind to StartsWith yields Read here and, through the handler
                // above, sets HarvestYearId to Guid.Empty; any other mode yields Write and keeps
                // the year.
                if (ContainsKind == ContainsOperatorKind.StartsWith)
                    return RightType.Read;
                
                return RightType.Write;
            }
        }

        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue<string>(NameProperty, value); }
        }

        /// <summary>
        /// Nullable, unlike HarvestYearId, whose cleared state is Guid.Empty rather than null.
        /// </summary>
        public Guid? FarmId
        {
            get { return GetValue<Guid?>(FarmIdProperty); }
            set { SetValue<Guid?>(FarmIdProperty, value); }
        }

        public Guid? FarmGroupId
        {
            get { return GetValue<Guid?>(FarmGroupIdProperty); }
            set { SetValue<Guid?>(FarmGroupIdProperty, value); }
        }

        public string Code
        {
            get { return GetValue<string>(CodeProperty); }
            set { SetValue<string>(CodeProperty, value); }
        }

        public FarmInfoLevels FarmInfoLevels
        {
            get { return GetValue<FarmInfoLevels>(FarmInfoLevelsProperty); }
            set { SetValue<FarmInfoLevels>(FarmInfoLevelsProperty, value); }
        }

        /// <summary>
        /// No setter, so callers change the nested settings through the returned view's own
        /// properties rather than replacing the view.
        /// </summary>
        public FarmFilterSettingsView FarmFilterSettings
        {
            get { return GetValue<FarmFilterSettingsView>(FarmFilterSettingsProperty); }
        }

        public FarmDeleteKind FarmDeleteKind
        {
            get { return GetValue<FarmDeleteKind>(FarmDeleteKindProperty); }
            set { SetValue<FarmDeleteKind>(FarmDeleteKindProperty, value); }
        }

        public string FarmGroupName
        {
            get { return GetValue<string>(FarmGroupNameProperty); }
            set { SetValue<string>(FarmGroupNameProperty, value); }
        }

        public string PACIdentification
        {
            get { return GetValue<string>(PACIdentificationProperty); }
            set { SetValue<string>(PACIdentificationProperty, value); }
        }

        public string NationalIdentification
        {
            get { return GetValue<string>(NationalIdentificationProperty); }
            set { SetValue<string>(NationalIdentificationProperty, value); }
        }

        /// <summary>
        /// Non-nullable: Guid.Empty is the value the StartsWith handler writes to clear it.
        /// </summary>
        public Guid HarvestYearId
        {
            get { return GetValue<Guid>(HarvestYearIdProperty); }
            set { SetValue<Guid>(HarvestYearIdProperty, value); }
        }

        /// <summary>
        /// Writes through ContainsKindProperty, the descriptor whose Changed event is handled in
        /// the static constructor.
        /// </summary>
        public ContainsOperatorKind ContainsKind
        {
            get { return GetValue<ContainsOperatorKind>(ContainsKindProperty); }
            set { SetValue<ContainsOperatorKind>(ContainsKindProperty, value); }
        }

        public IList<Guid> SpecificationIds
        {
            get { return GetValue<IList<Guid>>(SpecificationIdsProperty); }
            set { SetValue<IList<Guid>>(SpecificationIdsProperty, value); }
        }

        public static readonly EntityInstanceProperty<FarmFilter, FarmFilterView> FarmFilterViewInstance = new EntityInstanceProperty<FarmFilter, FarmFilterView>();

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, string> NameProperty = new EntityValueProperty<FarmFilter, FarmFilterView, string>("Name");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, Guid?> FarmIdProperty = new EntityValueProperty<FarmFilter, FarmFilterView, Guid?>("FarmId");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, Guid?> FarmGroupIdProperty = new EntityValueProperty<FarmFilter, FarmFilterView, Guid?>("FarmGroupId");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, string> CodeProperty = new EntityValueProperty<FarmFilter, FarmFilterView, string>("Code");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, FarmInfoLevels> FarmInfoLevelsProperty = new EntityValueProperty<FarmFilter, FarmFilterView, FarmInfoLevels>("FarmInfoLevels");

        /// <summary>
        /// Reference descriptor pairing the FarmFilterSettings entity with its
        /// FarmFilterSettingsView, which is the type the FarmFilterSettings getter returns.
        /// </summary>
        public static readonly EntityReferenceProperty<FarmFilter, FarmFilterView, FarmFilterSettings, FarmFilterSettingsView> FarmFilterSettingsProperty = new EntityReferenceProperty<FarmFilter, FarmFilterView, FarmFilterSettings, FarmFilterSettingsView>("FarmFilterSettings");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, FarmDeleteKind> FarmDeleteKindProperty = new EntityValueProperty<FarmFilter, FarmFilterView, FarmDeleteKind>("FarmDeleteKind");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, string> FarmGroupNameProperty = new EntityValueProperty<FarmFilter, FarmFilterView, string>("FarmGroupName");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, string> PACIdentificationProperty = new EntityValueProperty<FarmFilter, FarmFilterView, string>("PACIdentification");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, string> NationalIdentificationProperty = new EntityValueProperty<FarmFilter, FarmFilterView, string>("NationalIdentification");

        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, Guid> HarvestYearIdProperty = new EntityValueProperty<FarmFilter, FarmFilterView, Guid>("HarvestYearId");

        /// <summary>
        /// The name "ContainsKind" here is the same string used in DependOn on
        /// HarvestYearRightType, so both must stay equal to the wrapper property's name.
        /// </summary>
        public static readonly EntityValueProperty<FarmFilter, FarmFilterView, ContainsOperatorKind> ContainsKindProperty = new EntityValueProperty<FarmFilter, FarmFilterView, ContainsOperatorKind>("ContainsKind");

        /// <summary>
        /// List-valued like CityIds in the settings view, hence EntityListPrimitiveProperty rather
        /// than EntityValueProperty.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<FarmFilter, FarmFilterView, Guid> SpecificationIdsProperty = new EntityListPrimitiveProperty<FarmFilter, FarmFilterView, Guid>("SpecificationIds");
    }
}
