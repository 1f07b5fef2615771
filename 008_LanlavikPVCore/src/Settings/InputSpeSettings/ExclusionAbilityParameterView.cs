using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{
    public class ExclusionAbilityParameterView : EntityViewBase<ExclusionAbilityParameter>
    {
        #region Constructors
        #endregion

        #region Static constructor and fields

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SpreadingAbilities Ability
        {
            get { return GetValue(AbilityProperty); }
            set { SetValue(AbilityProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView> ExclusionAbilityParameterViewInstance = new EntityInstanceProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView, SpreadingAbilities> AbilityProperty = new EntityValueProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView, SpreadingAbilities>("Ability");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SpeKindId
        {
            get { return GetValue(SpeKindIdProperty); }
            set { SetValue(SpeKindIdProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView, System.Guid> SpeKindIdProperty = new EntityValueProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView, System.Guid>("SpeKindId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsExcluded
        {
            get { return GetValue(IsExcludedProperty); }
            set { SetValue(IsExcludedProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView, System.Nullable<System.Boolean>> IsExcludedProperty = new EntityValueProperty<ExclusionAbilityParameter, ExclusionAbilityParameterView, System.Nullable<System.Boolean>>("IsExcluded");
        #endregion
    }
}
