/*
 * Binding views for the other-supply business filter. OtherSupplyFilterView wraps the filter
 * entity: it holds a reference to its stored settings view, an info level and a nullable
 * warning-test flag. OtherSupplyFilterSettingsView holds the user's criteria: the selected supply
 * kind ids, a ThirdId and a name text. The filter module in OtherSupplyBusinessFilterModule.cs
 * replaces the settings object when it loads or clears the filter. It uses the OtherSupplyKinds
 * descriptor as the key of its supply-kind lookup and empties that list when the default filter
 * settings change.
 */
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Supply.OtherSupply.OtherSupplyBusinessFilter
{
    /// <summary>
    /// Filtre Fournitures Supplémentaires.
    /// </summary>
    public class OtherSupplyFilterView : FilterBaseView<OtherSupplyFilter> {
        #region Descriptors

        public static readonly EntityInstanceProperty<OtherSupplyFilter, OtherSupplyFilterView> OtherSupplyFilterViewInstance =
            new EntityInstanceProperty<OtherSupplyFilter, OtherSupplyFilterView>();

        /// <summary>
        /// The descriptor keeps the "OtherFilterSettings" member name as a string. Renaming the
        /// entity member without changing it would break the link.
        /// </summary>
        public static readonly EntityReferenceProperty<OtherSupplyFilter, OtherSupplyFilterView, OtherSupplyFilterSettings, OtherSupplyFilterSettingsView> OtherFilterSettingsProperty =
            new EntityReferenceProperty<OtherSupplyFilter, OtherSupplyFilterView, OtherSupplyFilterSettings, OtherSupplyFilterSettingsView>("OtherFilterSettings");

        public static readonly EntityValueProperty<OtherSupplyFilter, OtherSupplyFilterView, OtherSupplyInfoLevels> InfoLevelsProperty =
            new EntityValueProperty<OtherSupplyFilter, OtherSupplyFilterView, OtherSupplyInfoLevels>("InfoLevels");

        public static readonly EntityValueProperty<OtherSupplyFilter, OtherSupplyFilterView, bool?> IsWarningTestNeededProperty =
            new EntityValueProperty<OtherSupplyFilter, OtherSupplyFilterView, bool?>("IsWarningTestNeeded");

        #endregion

        #region Constructors

        #endregion

        #region Properties

        /// <summary>
        /// There is no setter. The settings are replaced through the underlying entity, as the
        /// filter module does.
        /// </summary>
        public OtherSupplyFilterSettingsView OtherFilterSettings {
            get { return GetValue<OtherSupplyFilterSettingsView>(OtherFilterSettingsProperty); }
        }

        public OtherSupplyInfoLevels InfoLevels {
            get { return GetValue<OtherSupplyInfoLevels>(InfoLevelsProperty); }
            set { SetValue<OtherSupplyInfoLevels>(InfoLevelsProperty, value); }
        }

        /// <summary>
        /// Nullable, so "not set" is a third state besides true and false.
        /// </summary>
        public bool? IsWarningTestNeeded {
            get { return GetValue<bool?>(IsWarningTestNeededProperty); }
            set { SetValue<bool?>(IsWarningTestNeededProperty, value); }
        }

        #endregion
    }

    /// <summary>
    /// Entité Option du filtre fournitures supplémentaires.
    /// </summary>
    public class OtherSupplyFilterSettingsView : SettingsBaseView<OtherSupplyFilterSettings> {
        #region Descriptors

        public static readonly EntityInstanceProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView> OtherSupplyFilterSettingsViewInstance =
            new EntityInstanceProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView>();

        /// <summary>
        /// List-of-primitive descriptor: the selected supply kinds are stored as plain int ids. The
        /// filter module also uses this static as the key that finds the supply-kind lookup's
        /// events.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView, int> OtherSupplyKindsProperty =
            new EntityListPrimitiveProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView, int>("OtherSupplyKinds");

        public static readonly EntityValueProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView, Guid> ThirdIdProperty =
            new EntityValueProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView, Guid>("ThirdId");

        public static readonly EntityValueProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView, string> NameFilteringProperty =
            new EntityValueProperty<OtherSupplyFilterSettings, OtherSupplyFilterSettingsView, string>("NameFiltering");

        #endregion

        #region Constructors

        #endregion

        #region Properties

        /// <summary>
        /// May be null. The filter module checks for null before copying or clearing it.
        /// </summary>
        public IList<int> OtherSupplyKinds {
            get { return GetValue<IList<int>>(OtherSupplyKindsProperty); }
            set { SetValue<IList<int>>(OtherSupplyKindsProperty, value); }
        }

        /// <summary>
        /// A non-nullable Guid, so "no value" appears as Guid.Empty and not as null.
        /// </summary>
        public Guid ThirdId {
            get { return GetValue<Guid>(ThirdIdProperty); }
            set { SetValue<Guid>(ThirdIdProperty, value); }
        }

        public string NameFiltering {
            get { return GetValue<string>(NameFilteringProperty); }
            set { SetValue<string>(NameFilteringProperty, value); }
        }

        #endregion
    }
}
