#pragma warning disable 1587

namespace Lanlavik.PV.Core.Economic.OtherCreditCost.OtherCreditCostBusinessFilter
{
    /// <summary>
    /// Generic Filter class OtherCreditCostFilterView for the entity OtherCreditCostFilter.
    /// </summary>
    public class OtherCreditCostFilterView : Lanlavik.PV.Core.BusinessFilter.FilterBaseView<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter>
    {
        /// <summary>
        /// Value of field "OtherCreditCostCategoryKind".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostCategoryKind OtherCreditCostCategoryKind
        {
            // The property has no backing field in this class. Reads and writes both go through
            // OtherCreditCostCategoryKindProperty, so this property and that descriptor always
            // refer to the same stored value.
            get
            {
                return GetValue(OtherCreditCostCategoryKindProperty);
            }
            set
            {
                // Writes use the same descriptor as the getter, so whatever the base class does in
                // SetValue applies to this field as to every other one.
                SetValue(OtherCreditCostCategoryKindProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "EndingFilterDate".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<System.DateTime> EndingFilterDate
        {
            // The date is nullable, so a filter can leave the ending bound unset. DateRightType
            // below, which its summary ties to the date properties, returns Writable only while
            // PeriodKind is BetweenTwoDates.
            get
            {
                return GetValue(EndingFilterDateProperty);
            }
            set
            {
                // Nothing here compares the two dates. An ending date earlier than
                // StartingFilterDate is passed on to SetValue as given.
                SetValue(EndingFilterDateProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "StartingFilterDate".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<System.DateTime> StartingFilterDate
        {
            // This date is paired with EndingFilterDate, but each reads and writes its own
            // descriptor, so setting one never changes the other in this class.
            get
            {
                return GetValue(StartingFilterDateProperty);
            }
            set
            {
                SetValue(StartingFilterDateProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "LastOtherCreditCost".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<int> LastOtherCreditCost
        {
            // This nullable count pairs with LastOtherCreditCostRightType, which is Writable only
            // when PeriodKind is LastOtherCreaditCost.
            get
            {
                return GetValue(LastOtherCreditCostProperty);
            }
            set
            {
                // Null is accepted because the descriptor is typed as a nullable int. No range
                // check is made here, so zero or a negative number reaches SetValue unchanged.
                SetValue(LastOtherCreditCostProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "ForNumberDays".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<int> ForNumberDays
        {
            // ForNumberDaysRightType makes this field writable only when PeriodKind is OtherDates.
            // Nothing in this class clears the value when PeriodKind moves to another kind, so a
            // value set earlier is still returned afterwards.
            get
            {
                return GetValue(ForNumberDaysProperty);
            }
            set
            {
                SetValue(ForNumberDaysProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "PeriodKind".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostPeriodKind PeriodKind
        {
            // This value drives all three right properties in the Rights region. Each of them
            // compares it against a single enum member every time it is read.
            get
            {
                return GetValue(PeriodKindProperty);
            }
            set
            {
                // Changing PeriodKind here is the one input the right values depend on. The
                // DependOn attributes on those properties name this property.
                SetValue(PeriodKindProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "PlotIds".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Collections.Generic.IList<System.Guid> PlotIds
        {
            // This list of plot ids uses a list-of-primitive descriptor, unlike the single-value
            // descriptors behind the scalar fields above.
            get
            {
                return GetValue(PlotIdsProperty);
            }
            set
            {
                // Null, empty or duplicate-laden lists reach SetValue unchanged. This class
                // neither checks nor deduplicates the ids.
                SetValue(PlotIdsProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "ThirdIds".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Collections.Generic.IList<System.Guid> ThirdIds
        {
            // This list uses the same list-of-Guid descriptor type as PlotIds, keyed by its own
            // name string, so the two lists stay independent.
            get
            {
                return GetValue(ThirdIdsProperty);
            }
            set
            {
                SetValue(ThirdIdsProperty, value);
            }
        }
        
        /// <summary>
        /// Value of field "OtherCreditCostKindIds".
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Collections.Generic.IList<System.Guid> OtherCreditCostKindIds
        {
            // Like the other id lists, it is read and written only through its descriptor and gets
            // no validation here.
            get
            {
                return GetValue(OtherCreditCostKindIdsProperty);
            }
            set
            {
                SetValue(OtherCreditCostKindIdsProperty, value);
            }
        }
        
        #region Variable members declaration
        
        /// <summary>
        /// Strong typed property for OtherCreditCostFilterView.OtherCreditCostFilterViewInstance.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView> OtherCreditCostFilterViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView>();
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostCategoryKind> OtherCreditCostCategoryKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostCategoryKind>("OtherCreditCostCategoryKind");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<System.DateTime>> EndingFilterDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<System.DateTime>>("EndingFilterDate");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<System.DateTime>> StartingFilterDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<System.DateTime>>("StartingFilterDate");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<int>> LastOtherCreditCostProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<int>>("LastOtherCreditCost");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<int>> ForNumberDaysProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, global::System.Nullable<int>>("ForNumberDays");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostPeriodKind> PeriodKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostPeriodKind>("PeriodKind");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, System.Guid> PlotIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, System.Guid>("PlotIds");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, System.Guid> ThirdIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, System.Guid>("ThirdIds");
        
        /// <summary>
        /// Strong typed property for filter view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, System.Guid> OtherCreditCostKindIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostFilter, OtherCreditCostFilterView, System.Guid>("OtherCreditCostKindIds");
        
        #endregion
        #region Rights
        
        /// <summary>
        /// Value of RightType to give right to property "ForNumberDays".
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("PeriodKind")]
        public Lanlavik.Rights.RightType ForNumberDaysRightType
        {
            // This is the right value for ForNumberDays. For example, with PeriodKind set to
            // OtherDates the getter returns Writable, and with any other period kind it falls
            // through to Filtered.
            get
            {
                // The comparison is an exact match against one member, so every other PeriodKind
                // value, including members not named in this class, lands on Filtered.
                if ((this.PeriodKind == Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostPeriodKind.OtherDates))
                {
                    return Lanlavik.Rights.RightType.Writable;
                }
                // Every PeriodKind produces a result and none throws, so the right can be read at
                // any time, even before PeriodKind has been set explicitly.
                return Lanlavik.Rights.RightType.Filtered;
            }
        }
        
        /// <summary>
        /// Value of RightType to give right to the date properties.
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("PeriodKind")]
        public Lanlavik.Rights.RightType DateRightType
        {
            // According to its summary, one right value serves both StartingFilterDate and
            // EndingFilterDate, so the two dates open and close together. For example, PeriodKind
            // BetweenTwoDates gives Writable here, while the other two rights, each matching a
            // different member, return Filtered.
            get
            {
                if ((this.PeriodKind == Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostPeriodKind.BetweenTwoDates))
                {
                    return Lanlavik.Rights.RightType.Writable;
                }
                // Any period kind other than BetweenTwoDates leaves both dates Filtered, even if
                // values were stored in them earlier.
                return Lanlavik.Rights.RightType.Filtered;
            }
        }
        
        /// <summary>
        /// Value of RightType to give right to property "LastOtherCreditCost".
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("PeriodKind")]
        public Lanlavik.Rights.RightType LastOtherCreditCostRightType
        {
            // This is the right value for LastOtherCreditCost. It matches the enum member spelled
            // LastOtherCreaditCost, so renaming that member requires the same change here.
            get
            {
                if ((this.PeriodKind == Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCostPeriodKind.LastOtherCreaditCost))
                {
                    return Lanlavik.Rights.RightType.Writable;
                }
                // Filtered is returned for every other PeriodKind, matching the fallback used by
                // the other two right properties.
                return Lanlavik.Rights.RightType.Filtered;
            }
        }
        #endregion
    }
}
#pragma warning restore 1587
