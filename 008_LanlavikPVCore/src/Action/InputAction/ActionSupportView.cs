using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Data;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action.InputAction
{
    public class ActionSupportView<T> : EntityViewBase<T>
        where T : Common.Action.ActionSupport
    {
        #region Property : ActionSupportViewInstance

        /// <summary>
        /// Static property that reference the property named 'ActionSupportView'
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, ActionSupportView<T>> ActionSupportViewInstance = new EntityInstanceProperty<T, ActionSupportView<T>>();

        #endregion

        #region Property : ActionSupportId

        /// <summary>
        /// Static property that reference the property named 'ActionSupportId'
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, ActionSupportView<T>, Guid> ActionSupportIdProperty = new EntityValueProperty<T, ActionSupportView<T>, Guid>("ActionSupportId");

        /// <summary>
        /// ActionSupportId
        /// </summary>
        /// <value>The ActionSupportId</value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ActionSupportId
        {
            get
            {
                return GetValue<Guid>(ActionSupportIdProperty);
            }
            set
            {
                SetValue(ActionSupportIdProperty, value);
            }
        }

        #endregion

        #region Property : SupportId

        /// <summary>
        /// Static property that reference the property named 'SupportId'
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, ActionSupportView<T>, Guid> SupportIdProperty = new EntityValueProperty<T, ActionSupportView<T>, Guid>("SupportId");

        /// <summary>
        /// SupportId
        /// </summary>
        /// <value>The SupportId</value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SupportId
        {
            get
            {
                return GetValue<Guid>(SupportIdProperty);
            }
            set
            {
                SetValue(SupportIdProperty, value);
            }
        }

        #endregion

        #region Property : GuidanceId

        /// <summary>
        /// Static property that reference the property named 'GuidanceId'
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, ActionSupportView<T>, Guid?> GuidanceIdProperty = new EntityValueProperty<T, ActionSupportView<T>, Guid?>("GuidanceId");

        /// <summary>
        /// GuidanceId
        /// </summary>
        /// <value>The GuidanceId</value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? GuidanceId
        {
            get
            {
                return GetValue<Guid?>(GuidanceIdProperty);
            }
            set
            {
                SetValue(GuidanceIdProperty, value);
            }
        }

        #endregion

        #region Property : SupportOrder

        /// <summary>
        /// Static property that reference the property named 'SupportOrder'
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, ActionSupportView<T>, int?> SupportOrderProperty = new EntityValueProperty<T, ActionSupportView<T>, int?>("SupportOrder");

        /// <summary>
        /// SupportOrder
        /// </summary>
        /// <value>The SupportOrder</value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? SupportOrder
        {
            get
            {
                return GetValue<int?>(SupportOrderProperty);
            }
            set
            {
                SetValue(SupportOrderProperty, value);
            }
        }

        #endregion

        #region Property : PhenologicalStageId

        /// <summary>
        /// Static property that reference the property named 'PhenologicalStageId'
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, ActionSupportView<T>, short?> PhenologicalStageIdProperty = new EntityValueProperty<T, ActionSupportView<T>, short?>("PhenologicalStageId");

        /// <summary>
        /// PhenologicalStageId
        /// </summary>
        /// <value>The PhenologicalStageId</value>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? PhenologicalStageId
        {
            get
            {
                return GetValue<short?>(PhenologicalStageIdProperty);
            }
            set
            {
                SetValue(PhenologicalStageIdProperty, value);
            }
        }

        #endregion
    }
}
