/*
 * Presents a Common.Settings.PlotSettings entity as a view of plot options. These are seven
 * nullable 16-bit flags, two nullable booleans, a ThirdId, a reference to the plot's user settings
 * and a list of OADPhytoKind values. Each stored member has a public static descriptor naming it,
 * and its instance property passes that descriptor to the inherited GetValue or SetValue. The five
 * booleans for Avisio, Atlas, Previlis, Mileos and Rimpro hold no state of their own. Each reads
 * whether its kind is in OADPhytoKinds and, when set, calls the private Update to add or remove
 * that kind in the same list. So OADPhytoKinds must return a non-null list before any of those
 * five is used.
 */
using System;
using System.Collections.Generic;
#region Translate Usings

#endregion
namespace Lanlavik.PV.Core.Settings.InputFieldSettings
{
    #region Entity PlotSettingsView

    #region Summary
    /// <summary>
    /// Représente le PlotSettingsView
    /// </summary>
    #endregion
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class PlotSettingsView : SettingsBaseView<global::Lanlavik.PV.Common.Settings.PlotSettings>
    {

        #region Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="global::Lanlavik.PV.Core.Settings.InputFieldSettings.PlotSettingsView"/>.
        /// </summary>
        public PlotSettingsView() : 
                base()
        {
        }
        #endregion Constructors
        #region PlotSettings Properties Static Accessors

        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance PlotSettingsView</summary>
        /// <value>Descripteur de propriété de la propriété PlotSettingsView</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView> PlotSettingsViewInstance = new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView>();
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsUndersownCropsManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsUndersownCropsManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>> IsUndersownCropsManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>>("IsUndersownCropsManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsSecondaryCropsManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsSecondaryCropsManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>> IsSecondaryCropsManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>>("IsSecondaryCropsManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsSPEManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsSPEManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>> IsSPEManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>>("IsSPEManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsZNTManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsZNTManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>> IsZNTManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>>("IsZNTManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsSPEManureManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsSPEManureManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>> IsSPEManureManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>>("IsSPEManureManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsSPELiquidManureManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsSPELiquidManureManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>> IsSPELiquidManureManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>>("IsSPELiquidManureManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsSPEOtherManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsSPEOtherManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>> IsSPEOtherManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, System.Nullable<global::System.Int16>>("IsSPEOtherManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance ThirdId</summary>
        /// <value>Descripteur de propriété de la propriété ThirdId</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::System.Guid> ThirdIdProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::System.Guid>("ThirdId");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance OADPhytoKinds</summary>
        /// <value>Descripteur de propriété de la propriété OADPhytoKinds</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind> OADPhytoKindsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind>("OADPhytoKinds");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsDairyCowsGrazingPressureManaged</summary>
        /// <value>Descripteur de propriété de la propriété IsDairyCowsGrazingPressureManaged</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::System.Nullable<bool>> IsDairyCowsGrazingPressureManagedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::System.Nullable<bool>>("IsDairyCowsGrazingPressureManaged");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance PlotUserSettings</summary>
        /// <value>Descripteur de propriété de la propriété PlotUserSettings</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::Lanlavik.PV.Common.Settings.PlotUserSettings, PlotUserSettingsView> PlotUserSettingsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::Lanlavik.PV.Common.Settings.PlotUserSettings, PlotUserSettingsView>("PlotUserSettings");
        #region Summary
        /// <summary>Propriété statique donnant accès à la propriété d'instance IsSendOnSFTPTracabilityEdition</summary>
        /// <value>Descripteur de propriété de la propriété IsSendOnSFTPTracabilityEdition</value>
        #endregion
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::System.Nullable<bool>> IsSendOnSFTPTracabilityEditionProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Settings.PlotSettings, PlotSettingsView, global::System.Nullable<bool>>("IsSendOnSFTPTracabilityEdition");
        #endregion PlotSettings Properties Static Accessors

        #region PlotSettings Properties Instance Accessors

        #region Summary
        /// <summary>IsUndersownCropsManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsUndersownCropsManaged
        {
            // The type is Nullable<Int16>, not bool, so the slot can hold null or any 16-bit
            // number. The view does no range check and returns the value as stored.
            get
            {
                return base.GetValue<global::System.Nullable<global::System.Int16>>(IsUndersownCropsManagedProperty);
            }
            // Null is accepted and written unchanged, which clears the flag back to its unset
            // state.
            set
            {
                // Uses the same descriptor as the getter, so a value set here is the one read
                // back.
                base.SetValue<global::System.Nullable<global::System.Int16>>(IsUndersownCropsManagedProperty, value);
            }
        }
        #region Summary
        /// <summary>IsSecondaryCropsManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsSecondaryCropsManaged
        {
            // Same nullable Int16 pattern as IsUndersownCropsManaged, read through its own
            // descriptor, IsSecondaryCropsManagedProperty.
            get
            {
                return base.GetValue<global::System.Nullable<global::System.Int16>>(IsSecondaryCropsManagedProperty);
            }
            set
            {
                // Any Int16 or null is passed through as given; nothing here ties this flag to the
                // other crop flags.
                base.SetValue<global::System.Nullable<global::System.Int16>>(IsSecondaryCropsManagedProperty, value);
            }
        }
        #region Summary
        /// <summary>IsSPEManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsSPEManaged
        {
            // Nullable Int16 read through IsSPEManagedProperty. IsSPEManureManaged,
            // IsSPELiquidManureManaged and IsSPEOtherManaged use separate descriptors, and this
            // view does not derive one from another.
            get
            {
                return base.GetValue<global::System.Nullable<global::System.Int16>>(IsSPEManagedProperty);
            }
            set
            {
                // Setting this value does not change the three other SPE flags; each is written on
                // its own.
                base.SetValue<global::System.Nullable<global::System.Int16>>(IsSPEManagedProperty, value);
            }
        }
        #region Summary
        /// <summary>IsZNTManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsZNTManaged
        {
            // Same nullable Int16 pattern, read through IsZNTManagedProperty.
            get
            {
                return base.GetValue<global::System.Nullable<global::System.Int16>>(IsZNTManagedProperty);
            }
            set
            {
                // Written as given through the getter's descriptor, with no range check.
                base.SetValue<global::System.Nullable<global::System.Int16>>(IsZNTManagedProperty, value);
            }
        }

        /// <summary>
        /// A derived flag with no descriptor or field: it is true when Avisio is present in
        /// OADPhytoKinds. It therefore changes whenever that list changes, including when the list
        /// is replaced through the OADPhytoKinds setter.
        /// </summary>
        public bool IsAvisioManaged
        {
            // Contains needs a non-null list, otherwise it throws NullReferenceException. With
            // OADPhytoKinds = [Atlas] this returns false; after IsAvisioManaged = true it returns
            // true.
            get { return OADPhytoKinds.Contains(Common.Parcels.Plot.OADPhytoKind.Avisio); }
            // Update edits the list returned by OADPhytoKinds in place rather than assigning a new
            // list through SetValue.
            set { Update(Common.Parcels.Plot.OADPhytoKind.Avisio, value); }
        }

        /// <summary>
        /// Same derived pattern as IsAvisioManaged, keyed on OADPhytoKind.Atlas.
        /// </summary>
        public bool IsAtlasManaged
        {
            get { return OADPhytoKinds.Contains(Common.Parcels.Plot.OADPhytoKind.Atlas); }
            // Setting false removes only the first Atlas entry. If the list held Atlas twice, for
            // example after assigning the list directly, the getter would still return true
            // afterwards.
            set { Update(Common.Parcels.Plot.OADPhytoKind.Atlas, value); }
        }
        /// <summary>
        /// Same derived pattern, keyed on OADPhytoKind.Previlis.
        /// </summary>
        public bool IsPrevilisManaged
        {
            get { return OADPhytoKinds.Contains(Common.Parcels.Plot.OADPhytoKind.Previlis); }
            // True adds Previlis only if it is absent; false removes its first occurrence.
            set { Update(Common.Parcels.Plot.OADPhytoKind.Previlis, value); }
        }
        /// <summary>
        /// Same derived pattern, keyed on OADPhytoKind.Mileos.
        /// </summary>
        public bool IsMileosManaged
        {
            get { return OADPhytoKinds.Contains(Common.Parcels.Plot.OADPhytoKind.Mileos); }
            // With OADPhytoKinds = [Atlas, Mileos], setting false leaves [Atlas], and this getter
            // then returns false.
            set { Update(Common.Parcels.Plot.OADPhytoKind.Mileos, value); }
        }
        /// <summary>
        /// Same derived pattern, keyed on OADPhytoKind.Rimpro.
        /// </summary>
        public bool IsRimproManaged
        {
            get { return OADPhytoKinds.Contains(Common.Parcels.Plot.OADPhytoKind.Rimpro); }
            // Setting true while Rimpro is already present leaves the list unchanged, so repeated
            // true assignments never add a second Rimpro.
            set { Update(Common.Parcels.Plot.OADPhytoKind.Rimpro, value); }
        }

        #region Summary
        /// <summary>IsSPEManureManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsSPEManureManaged
        {
            // Nullable Int16 read through IsSPEManureManagedProperty, independent of IsSPEManaged.
            get
            {
                return base.GetValue<global::System.Nullable<global::System.Int16>>(IsSPEManureManagedProperty);
            }
            set
            {
                // Passed through as given; null clears the value.
                base.SetValue<global::System.Nullable<global::System.Int16>>(IsSPEManureManagedProperty, value);
            }
        }
        #region Summary
        /// <summary>IsSPELiquidManureManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsSPELiquidManureManaged
        {
            // Nullable Int16 read through IsSPELiquidManureManagedProperty.
            get
            {
                return base.GetValue<global::System.Nullable<global::System.Int16>>(IsSPELiquidManureManagedProperty);
            }
            set
            {
                // Written as given through the getter's descriptor.
                base.SetValue<global::System.Nullable<global::System.Int16>>(IsSPELiquidManureManagedProperty, value);
            }
        }
        #region Summary
        /// <summary>IsSPEOtherManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int16> IsSPEOtherManaged
        {
            // Nullable Int16 read through IsSPEOtherManagedProperty.
            get
            {
                return base.GetValue<global::System.Nullable<global::System.Int16>>(IsSPEOtherManagedProperty);
            }
            set
            {
                // Written as given through the getter's descriptor.
                base.SetValue<global::System.Nullable<global::System.Int16>>(IsSPEOtherManagedProperty, value);
            }
        }
        #region Summary
        /// <summary>ThirdId</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid ThirdId
        {
            // This ThirdId has its own descriptor, bound to PlotSettings. It is distinct from the
            // ThirdId descriptor in FertiDomainSettingsView, and nothing here keeps the two equal.
            get
            {
                return base.GetValue<global::System.Guid>(ThirdIdProperty);
            }
            set
            {
                // Any Guid is accepted without checks.
                base.SetValue<global::System.Guid>(ThirdIdProperty, value);
            }
        }
        #region Summary
        /// <summary>OADPhytoKinds</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Collections.Generic.IList<global::Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind> OADPhytoKinds
        {
            // This is the list that the five derived booleans read and that Update modifies.
            // Editing it directly, for example with Add or Clear, changes those booleans too.
            get
            {
                // The descriptor is an EntityListPrimitiveProperty named "OADPhytoKinds", and the
                // value is read as an IList of the enum.
                return base.GetValue<global::System.Collections.Generic.IList<global::Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind>>(OADPhytoKindsProperty);
            }
            set
            {
                // Assigning a new list replaces the one the derived booleans read. Duplicates or
                // missing kinds in it are kept as given, since nothing here filters them.
                base.SetValue<global::System.Collections.Generic.IList<global::Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind>>(OADPhytoKindsProperty, value);
            }
        }
        #region Summary
        /// <summary>IsDairyCowsGrazingPressureManaged</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<bool> IsDairyCowsGrazingPressureManaged
        {
            // Nullable<bool>, so true, false and null are three distinct states, returned
            // unchanged.
            get
            {
                return base.GetValue<global::System.Nullable<bool>>(IsDairyCowsGrazingPressureManagedProperty);
            }
            set
            {
                // Null is written as is rather than treated as false.
                base.SetValue<global::System.Nullable<bool>>(IsDairyCowsGrazingPressureManagedProperty, value);
            }
        }
        #region Summary
        /// <summary>PlotUserSettings</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotUserSettingsView PlotUserSettings
        {
            // Only a getter is declared, so the user settings reference cannot be replaced through
            // this view. Its contents are changed through the returned PlotUserSettingsView.
            get
            {
                // The type argument is the view type, so the nested PlotUserSettingsView is
                // returned through PlotUserSettingsProperty.
                return base.GetValue<PlotUserSettingsView>(PlotUserSettingsProperty);
            }
        }
        #region Summary
        /// <summary>IsSendOnSFTPTracabilityEdition</summary>
        #endregion
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<bool> IsSendOnSFTPTracabilityEdition
        {
            // Nullable<bool> read through IsSendOnSFTPTracabilityEditionProperty; null is returned
            // unchanged.
            get
            {
                return base.GetValue<global::System.Nullable<bool>>(IsSendOnSFTPTracabilityEditionProperty);
            }
            set
            {
                // Written as given, with null allowed.
                base.SetValue<global::System.Nullable<bool>>(IsSendOnSFTPTracabilityEditionProperty, value);
            }
        }
        #endregion PlotSettings Properties Instance Accessors

        #region utilitaires class
        /// <summary>
        /// Called by the five derived boolean setters to keep OADPhytoKinds in step with one flag.
        /// True makes sure the kind is present, and false removes its first occurrence. For
        /// example, from [Atlas, Mileos], Update(Mileos, false) finds index 1 and leaves [Atlas].
        /// Update(Avisio, true) then finds -1 and gives [Atlas, Avisio].
        /// </summary>
        private void Update(Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind kind, bool isVisible)
        {            
            // The flag picks the branch: add when true, remove when false.
            if (isVisible)
            {
                // IndexOf returns -1 when the kind is absent. This check is what keeps repeated
                // true assignments from adding the kind twice.
                if (OADPhytoKinds.IndexOf(kind) == -1)
                    OADPhytoKinds.Add(kind);
            }
            else
            {
                // The position is looked up first so that an absent kind, with IndexOf returning
                // -1, leaves the list untouched. Setting false on an absent kind is therefore a
                // no-op.
                int index = OADPhytoKinds.IndexOf(kind);
                // RemoveAt removes just the one entry at the index found, so any later duplicate
                // of the same kind stays in the list.
                if (index != -1)
                    OADPhytoKinds.RemoveAt(index);
            }
        }
        #endregion
    }
    #endregion Entity PlotSettingsView
}
