namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
    /// <summary>
    /// Entité : Vue filtre sur liste de cultures selon aspect et saison
    /// </summary>
    /// <remarks>Documentation complète via la classe / l'interface LookupAllCrop</remarks>
    public class LookupAllCropView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop>
    {
        /// <summary>
        ///     La couleur de foreground dans le lookup correspondant aux cultures référentielles et non référentielles
        /// </summary>
        /// <value>foreground</value>
        public string ReferentialForeground
        {
            get
            {
                return Lanlavik.PV.Common.Lookup.PVLookupHelper.GetForeground(this.Entity.IsReferential, this.Entity.IsVisible);
            }
        }
        /// <summary>
        ///     Le style de police dans le lookup correspondant aux cultures référentielles et non référentielles
        /// </summary>
        /// <value>style de police</value>
        public string ReferentialFontStyle
        {
            get
            {
                return Lanlavik.PV.Common.Lookup.PVLookupHelper.GetReferentialFontStyle(this.Entity.IsReferential);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? Id
        {
            get
            {
                return GetValue<System.Guid?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid?>)IdProperty);
            }
            set
            {
                SetValue<System.Guid?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid?>)IdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)NameProperty);
            }
            set
            {
                SetValue<string>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<string>)NameProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsAllCrop
        {
            get
            {
                return GetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsAllCropProperty);
            }
            set
            {
                SetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsAllCropProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsVisible
        {
            get
            {
                return GetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsVisibleProperty);
            }
            set
            {
                SetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsVisibleProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsReferential
        {
            get
            {
                return GetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsReferentialProperty);
            }
            set
            {
                SetValue<short?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<short?>)IsReferentialProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? AspectId
        {
            get
            {
                return GetValue<System.Guid?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid?>)AspectIdProperty);
            }
            set
            {
                SetValue<System.Guid?>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid?>)AspectIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView> LookupAllCropViewInstance =
            new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, System.Guid?> IdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, System.Guid?>("Id");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, string> NameProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, string>("Name");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, short?> IsAllCropProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, short?>("IsAllCrop");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, short?> IsVisibleProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, short?>("IsVisible");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, short?> IsReferentialProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, short?>("IsReferential");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, System.Guid?> AspectIdProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Supply.ActiveSubstance.LookupAllCrop, LookupAllCropView, System.Guid?>("AspectId");
    }
}
