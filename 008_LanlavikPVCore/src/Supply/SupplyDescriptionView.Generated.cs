using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply {
    public partial class SupplyDescriptionView {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SupplyDescription, SupplyDescriptionView> SupplyDescriptionViewInstance = new EntityInstanceProperty<SupplyDescription, SupplyDescriptionView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, string> NameProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, string> CodeProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, string>("Code");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid> UnitIdProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid>("UnitId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, int?> SupplyKindIdProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, int?>("SupplyKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid?> ReferentialSupplyIdProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid?>("ReferentialSupplyId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, string> CommentProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, string>("Comment");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, short?> IsVisibleProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, short?>("IsVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, short?> IsLockedProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, short?>("IsLocked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid> ImageIdProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid>("ImageId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, string> CodeIIProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, string>("CodeII");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, short?> IsMainProductProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, short?>("IsMainProduct");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid?> PurchaseUnitIdProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, Guid?>("PurchaseUnitId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SupplyDescription, SupplyDescriptionView, decimal?> PurchaseUnitConversionProperty = new EntityValueProperty<SupplyDescription, SupplyDescriptionView, decimal?>("PurchaseUnitConversion");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name {
            get {
                return GetValue(NameProperty);
            }
            set {
                SetValue(NameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code {
            get {
                return GetValue(CodeProperty);
            }
            set {
                SetValue(CodeProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid UnitId {
            get {
                return GetValue(UnitIdProperty);
            }
            set {
                SetValue(UnitIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? SupplyKindId {
            get {
                return GetValue(SupplyKindIdProperty);
            }
            set {
                SetValue(SupplyKindIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? ReferentialSupplyId {
            get {
                return GetValue(ReferentialSupplyIdProperty);
            }
            set {
                SetValue(ReferentialSupplyIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment {
            get {
                return GetValue(CommentProperty);
            }
            set {
                SetValue(CommentProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsVisible {
            get {
                return GetValue(IsVisibleProperty);
            }
            set {
                SetValue(IsVisibleProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsLocked {
            get {
                return GetValue(IsLockedProperty);
            }
            set {
                SetValue(IsLockedProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ImageId {
            get {
                return GetValue(ImageIdProperty);
            }
            set {
                SetValue(ImageIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CodeII {
            get {
                return GetValue(CodeIIProperty);
            }
            set {
                SetValue(CodeIIProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsMainProduct {
            get {
                return GetValue(IsMainProductProperty);
            }
            set {
                SetValue(IsMainProductProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PurchaseUnitId {
            get {
                return GetValue(PurchaseUnitIdProperty);
            }
            set {
                SetValue(PurchaseUnitIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PurchaseUnitConversion {
            get {
                return GetValue(PurchaseUnitConversionProperty);
            }
            set {
                SetValue(PurchaseUnitConversionProperty, value);
            }
        }
    }
}
