using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lanlavik.PV.Core.Map.Representation.ConfigTheme
{
    /// <summary>
    ///  Vue du type d'entité <see cref="LabelVariable"/>.
    /// </summary>
    public partial class LabelVariableView
    {
        /// <summary>
        /// Le UID de la variable
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid LabelVariableId
        {
            get { return this.GetValue(LabelVariableIdProperty); }
            set { this.SetValue(LabelVariableIdProperty, value); }
        }

        /// <summary>
        /// L'ordre de la variable dans le label
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Order
        {
            get { return this.GetValue(OrderProperty); }
            set { this.SetValue(OrderProperty, value); }
        }

        /// <summary>
        /// Indique si la variable peut être déplacée
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsMovable
        {
            get { return this.GetValue(IsMovableProperty); }
            set { this.SetValue(IsMovableProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LabelVariable, LabelVariableView> LabelVariableViewInstance = new EntityInstanceProperty<LabelVariable, LabelVariableView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelVariable, LabelVariableView, System.Guid> LabelVariableIdProperty = new EntityValueProperty<LabelVariable, LabelVariableView, System.Guid>("LabelVariableId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelVariable, LabelVariableView, int?> OrderProperty = new EntityValueProperty<LabelVariable, LabelVariableView, int?>("Order");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LabelVariable, LabelVariableView, bool?> IsMovableProperty = new EntityValueProperty<LabelVariable, LabelVariableView, bool?>("IsMovable");
    }
}
