/*
 * A typed view over an AdviceFilter entity, marked with GeneratedCodeAttribute, that exposes each
 * filter criterion as a CLR property. Each criterion has a static descriptor (an
 * EntityValueProperty or an EntityListPrimitiveProperty) built with the criterion's name, and the
 * matching instance property does no work of its own: it only forwards to the base class's
 * GetValue or SetValue with that descriptor. Storage, change handling and defaults therefore all
 * live in FilterBaseView and the descriptor types, not here. The static fields must be initialized
 * before any instance property is used, which static field initialization guarantees.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.Fertilizing.InputAdvice.AdviceBusinessFilter
{
    /// <summary>
    /// The generic argument ties this view to AdviceFilter, and every descriptor below repeats
    /// AdviceFilter and AdviceFilterView as its first two type arguments.
    /// </summary>
    public class AdviceFilterView : PV.Core.BusinessFilter.FilterBaseView<Lanlavik.PV.Common.Advice.AdviceFilter>
    {
        #region Constants
        /// <summary>
        /// Unlike the other descriptors, this one is built without a property name and is not
        /// paired with a wrapper property in this class.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView> AdviceFilterViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView>();
        
        /// <summary>
        /// The string passed to each descriptor is the same as the name of the wrapper property
        /// that uses it, so AdviceInfoLevelProperty is named AdviceInfoLevel; keep the two in step
        /// when renaming.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceInfoLevel> AdviceInfoLevelProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceInfoLevel>("AdviceInfoLevel");
        
        /// <summary>
        /// The descriptor name is singular (AdviceCloseState) while the value type is the plural
        /// AdviceCloseStates.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceCloseStates> AdviceCloseStateProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceCloseStates>("AdviceCloseState");
        
        /// <summary>
        /// As with the close state, the name is AdviceUpdateState while the value type is
        /// AdviceUpdateStates.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceUpdateStates> AdviceUpdateStateProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceUpdateStates>("AdviceUpdateState");
        
        /// <summary>
        /// The third type argument fixes the value type that GetValue and SetValue use for this
        /// criterion.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceKind> AdviceKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.Advice.AdviceKind>("AdviceKind");

        /// <summary>
        /// Four descriptors share the BooleanOrEmptyResponse type. This one and the next three
        /// differ only in their name string, so a copy-paste slip in a name would bind a wrapper to
        /// the wrong criterion without any compile error.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse> InitializedCurrentAdviceProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse>("InitializedCurrentAdvice");
        
        /// <summary>
        /// Same value type as InitializedCurrentAdvice, but registered under its own name,
        /// InitializedPreviousAdvice.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse> InitializedPreviousAdviceProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse>("InitializedPreviousAdvice");
        
        /// <summary>
        /// Registered as FinishedCurrentAdvice, again with the BooleanOrEmptyResponse type.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse> FinishedCurrentAdviceProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse>("FinishedCurrentAdvice");

        /// <summary>
        /// The last of the four BooleanOrEmptyResponse descriptors, registered as
        /// ClosedCurrentAdvice.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse> ClosedCurrentAdviceProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, Lanlavik.PV.Common.BooleanOrEmptyResponse>("ClosedCurrentAdvice");

        /// <summary>
        /// A list descriptor with string elements. It uses EntityListPrimitiveProperty instead of
        /// EntityValueProperty, and its wrapper exposes IList of string.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, string> RegionLevel2CodesProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, string>("RegionLevel2Codes");
        
        /// <summary>
        /// A list descriptor like RegionLevel2Codes, but its elements are Guid values.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, System.Guid> CompanyLaborIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, System.Guid>("CompanyLaborIds");

        /// <summary>
        /// The value type is Nullable of bool, so null is a third value that is stored and returned
        /// separately from true and false.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, System.Nullable<bool>> OADValidatedProperty = new EntityValueProperty<Lanlavik.PV.Common.Advice.AdviceFilter, AdviceFilterView, System.Nullable<bool>>("OADValidated");      
        #endregion
        
        #region Properties
        /// <summary>
        /// Every wrapper below follows this pattern. For example, setting AdviceInfoLevel to a
        /// value calls SetValue(AdviceInfoLevelProperty, value), and a later read calls GetValue of
        /// AdviceInfoLevel with the same descriptor, so both sides reach the same slot of the base
        /// view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Advice.AdviceInfoLevel AdviceInfoLevel
        {
            get
            {
                // The type argument here must equal the descriptor's third type argument;
                // otherwise GetValue is asked for a type the descriptor does not declare.
                return GetValue<Lanlavik.PV.Common.Advice.AdviceInfoLevel>(AdviceInfoLevelProperty);
            }
            set
            {
                SetValue(AdviceInfoLevelProperty, value);
            }
        }
        
        /// <summary>
        /// Reads and writes go through AdviceCloseStateProperty, with the value typed as
        /// AdviceCloseStates.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Advice.AdviceCloseStates AdviceCloseState
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.Advice.AdviceCloseStates>(AdviceCloseStateProperty);
            }
            set
            {
                SetValue(AdviceCloseStateProperty, value);
            }
        }
        
        /// <summary>
        /// Forwards to AdviceUpdateStateProperty, the descriptor registered under the name
        /// AdviceUpdateState.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Advice.AdviceUpdateStates AdviceUpdateState
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.Advice.AdviceUpdateStates>(AdviceUpdateStateProperty);
            }
            set
            {
                SetValue(AdviceUpdateStateProperty, value);
            }
        }
        
        /// <summary>
        /// Forwards to AdviceKindProperty; the wrapper adds no validation, so any AdviceKind value
        /// reaches SetValue unchanged.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Advice.AdviceKind AdviceKind
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.Advice.AdviceKind>(AdviceKindProperty);
            }
            set
            {
                SetValue(AdviceKindProperty, value);
            }
        }
        
        /// <summary>
        /// The four BooleanOrEmptyResponse wrappers from here on differ only in the descriptor each
        /// one passes.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.BooleanOrEmptyResponse InitializedCurrentAdvice
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.BooleanOrEmptyResponse>(InitializedCurrentAdviceProperty);
            }
            set
            {
                SetValue(InitializedCurrentAdviceProperty, value);
            }
        }
        
        /// <summary>
        /// Uses InitializedPreviousAdviceProperty, not the Current descriptor above, even though
        /// both have the same value type.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.BooleanOrEmptyResponse InitializedPreviousAdvice
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.BooleanOrEmptyResponse>(InitializedPreviousAdviceProperty);
            }
            set
            {
                SetValue(InitializedPreviousAdviceProperty, value);
            }
        }
        
        /// <summary>
        /// Forwards to FinishedCurrentAdviceProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.BooleanOrEmptyResponse FinishedCurrentAdvice
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.BooleanOrEmptyResponse>(FinishedCurrentAdviceProperty);
            }
            set
            {
                SetValue(FinishedCurrentAdviceProperty, value);
            }
        }

        /// <summary>
        /// Forwards to ClosedCurrentAdviceProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.BooleanOrEmptyResponse ClosedCurrentAdvice
        {
            get
            {
                return GetValue<Lanlavik.PV.Common.BooleanOrEmptyResponse>(ClosedCurrentAdviceProperty);
            }
            set
            {
                SetValue(ClosedCurrentAdviceProperty, value);
            }
        }
        
        /// <summary>
        /// The getter returns whatever list object the base view holds, and the setter stores the
        /// list passed in. Whether that object is copied or shared depends on SetValue and
        /// GetValue, not on this wrapper.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<string> RegionLevel2Codes
        {
            get
            {
                return GetValue<System.Collections.Generic.IList<string>>(RegionLevel2CodesProperty);
            }
            set
            {
                SetValue(RegionLevel2CodesProperty, value);
            }
        }
        
        /// <summary>
        /// Forwards to CompanyLaborIdsProperty, passing IList of Guid as the type argument to
        /// GetValue.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> CompanyLaborIds
        {
            get
            {
                return GetValue<System.Collections.Generic.IList<System.Guid>>(CompanyLaborIdsProperty);
            }
            set
            {
                SetValue(CompanyLaborIdsProperty, value);
            }
        }
        
        /// <summary>
        /// A null value is passed straight to SetValue; this wrapper neither turns null into false
        /// nor turns false into null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> OADValidated
        {
            get
            {
                return GetValue<System.Nullable<bool>>(OADValidatedProperty);
            }
            set
            {
                SetValue(OADValidatedProperty, value);
            }
        }
        #endregion
    }
}
