using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// System view for layer <see cref="OperationItemKind"/>
    /// </summary>
    public partial class OperationItemKindView
    {

        #region Properties

        /// <summary>Property <see cref="OperationItemKindViewInstance"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OperationItemKind, OperationItemKindView> OperationItemKindViewInstance = new EntityInstanceProperty<OperationItemKind, OperationItemKindView>();

        /// <summary>API property <see cref="OperationKindIdProperty"/>
        /// <para>
        /// Class representing an operation kind (Seeding, etc.)
        /// </para></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? OperationKindId
        {
            get => GetValue(OperationKindIdProperty);
            set => SetValue(OperationKindIdProperty, value);
        }

        /// <summary>Property <see cref="OperationKindIdProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemKind, OperationItemKindView, int?> OperationKindIdProperty = new EntityValueProperty<OperationItemKind, OperationItemKindView, int?>(nameof(OperationKindId));

        /// <summary>API property <see cref="OperationNameProperty"/>
        /// <para>
        /// Operation label
        /// </para></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string OperationName
        {
            get => GetValue(OperationNameProperty);
            set => SetValue(OperationNameProperty, value);
        }

        /// <summary>Property <see cref="OperationNameProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemKind, OperationItemKindView, string> OperationNameProperty = new EntityValueProperty<OperationItemKind, OperationItemKindView, string>(nameof(OperationName));

        /// <summary>API property <see cref="ColorProperty"/>
        /// <para>
        /// Operation color
        /// </para></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Color
        {
            get => GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>Property <see cref="ColorProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OperationItemKind, OperationItemKindView, int?> ColorProperty = new EntityValueProperty<OperationItemKind, OperationItemKindView, int?>(nameof(Color));

        /// <summary>API property <see cref="OperationItemSubKindsProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<OperationItemSubKindView> OperationItemSubKinds
        {
            get => GetValue(OperationItemSubKindsProperty);
        }

        /// <summary>Property <see cref="OperationItemSubKindsProperty"/></summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<OperationItemKind, OperationItemKindView, OperationItemSubKind, OperationItemSubKindView> OperationItemSubKindsProperty = new EntityListProperty<OperationItemKind, OperationItemKindView, OperationItemSubKind, OperationItemSubKindView>(nameof(OperationItemSubKinds));
        #endregion
    }
}
