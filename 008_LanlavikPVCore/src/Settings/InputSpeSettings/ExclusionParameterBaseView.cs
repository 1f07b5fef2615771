using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{
    public class ExclusionParameterBaseView<T> : EntityViewBase<T>
        where T:ExclusionParameterBase
    {
        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityInstanceProperty<T, ExclusionParameterBaseView<T>> ExclusionParameterBaseViewInstance = new EntityInstanceProperty<T, ExclusionParameterBaseView<T>>();
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<T, ExclusionParameterBaseView<T>, Guid> IdProperty = new EntityValueProperty<T, ExclusionParameterBaseView<T>, global::System.Guid>("Id");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<T, ExclusionParameterBaseView<T>, Guid> ObjectBusinessKindIdProperty = new EntityValueProperty<T, ExclusionParameterBaseView<T>, global::System.Guid>("ObjectBusinessKindId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        static public readonly EntityValueProperty<T, ExclusionParameterBaseView<T>, Guid> SpeKindIdProperty = new EntityValueProperty<T, ExclusionParameterBaseView<T>, global::System.Guid>("SpeKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid ObjectBusinessKindId
        {
            get
            {
                return GetValue(ObjectBusinessKindIdProperty);
            }
            set
            {
                SetValue(ObjectBusinessKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid SpeKindId
        {
            get
            {
                return GetValue(SpeKindIdProperty);
            }
            set
            {
                SetValue(SpeKindIdProperty, value);
            }
        }

        #endregion

    }
}
