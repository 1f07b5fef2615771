namespace Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator
{
    using System;
    using System.Linq;
    using Lanlavik.PV.Core.Fertilizing;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Enumerable = System.Linq.Enumerable;
    
    
    public class AdviceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Advice.Advice> {
        
        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.Internal.ViewBase`1.ViewValueProperty`2"/> class that defines the IsCurrentAdviceClosed property.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Advice.Advice>.ViewValueProperty<AdviceView, bool> IsCurrentAdviceClosedProperty =
                new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Advice.Advice>.ViewValueProperty<AdviceView, bool>("IsCurrentAdviceClosed");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.Internal.ViewBase`1.ViewValueProperty`2"/> class that defines the IsCurrentAdvicePublished property.
        /// </summary>
        public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Advice.Advice>.ViewValueProperty<AdviceView, bool> IsCurrentAdvicePublishedProperty =
                new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Advice.Advice>.ViewValueProperty<AdviceView, bool>("IsCurrentAdvicePublished");


        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty2"/> class that defines this view instance.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView> AdviceViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView>();

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the Id property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Guid> IdProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Guid>("Id");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the FarmId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Guid> FarmIdProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Guid>("FarmId");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the HarvestYearId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<System.Guid>> HarvestYearIdProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<System.Guid>>("HarvestYearId");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the ThirdId property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Guid> ThirdIdProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Guid>("ThirdId");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsClosed property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<short>> IsClosedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<short>>("IsClosed");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsPublished property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<short>> IsPublishedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<short>>("IsPublished");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the AdviceDate property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<System.DateTime>> AdviceDateProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<System.DateTime>>("AdviceDate");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the ClosingDate property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<System.DateTime>> ClosingDateProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<System.DateTime>>("ClosingDate");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the FertiAdvice property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Fertilizing.FertiAdvice, FertiAdviceView> FertiAdviceProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Fertilizing.FertiAdvice, FertiAdviceView>("FertiAdvice");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsUpdated property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<short>> IsUpdatedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<short>>("IsUpdated");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the AdviceKind property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Advice.AdviceKind> AdviceKindProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Advice.AdviceKind>("AdviceKind");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the CompanyName property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string> CompanyNameProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string>("CompanyName");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the FarmName property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string> FarmNameProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string>("FarmName");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the FarmCode property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string> FarmCodeProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string>("FarmCode");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the PlotNumber property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<int>> PlotNumberProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<int>>("PlotNumber");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the PlotSurface property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<decimal>> PlotSurfaceProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<decimal>>("PlotSurface");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsCurrentAdviceInitialized property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>> IsCurrentAdviceInitializedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>>("IsCurrentAdviceInitialized");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsPreviousAdviceInitialized property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>> IsPreviousAdviceInitializedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>>("IsPreviousAdviceInitialized");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsCurrentAdviceFinished property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>> IsCurrentAdviceFinishedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>>("IsCurrentAdviceFinished");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsFarmstarValidated property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>> IsFarmstarValidatedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>>("IsFarmstarValidated");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsAirinovValidated property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>> IsAirinovValidatedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>>("IsAirinovValidated");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the IsAbelioValidated property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>> IsAbelioValidatedProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>>("IsAbelioValidated");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the ClosedBy property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string> ClosedByProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, string>("ClosedBy");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty4"/> class that defines the NeedShowInitializationMessage property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>> NeedShowInitializationMessageProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, System.Nullable<bool>>("NeedShowInitializationMessage");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the ParcelsBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> ParcelsBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("ParcelsBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the FertilizerDiaryBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> FertilizerDiaryBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("FertilizerDiaryBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the FluxDeclarationBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> FluxDeclarationBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("FluxDeclarationBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the OADFertiBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> OADFertiBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("OADFertiBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the PACDeclarationBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> PACDeclarationBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("PACDeclarationBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the ManurePlanBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> ManurePlanBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("ManurePlanBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the SpreadingPlanMOBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> SpreadingPlanMOBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("SpreadingPlanMOBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the SpreadingPlanZNTBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> SpreadingPlanZNTBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("SpreadingPlanZNTBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the PhytoDiaryBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> PhytoDiaryBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("PhytoDiaryBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the EconomicMonitoringBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> EconomicMonitoringBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("EconomicMonitoringBenefit");

        /// <summary>
        /// Gets an instance of the <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty4"/> class that defines the TraceabilityBenefit property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> TraceabilityBenefitProperty =
                new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Advice.Advice, AdviceView, Lanlavik.PV.Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>("TraceabilityBenefit");
        
        static AdviceView() {
            AdviceViewInstance.Initialized += AdviceViewInstance_Initialized;
        }

        private static void AdviceViewInstance_Initialized(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Advice.Advice, AdviceView> e) {
            if ((e.Trigger == Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedTrigger.DocumentView)) {
                return;
            }
            if (e.EntityView.IsClosed.HasValue) {
                e.EntityView.IsCurrentAdviceClosed = (e.EntityView.IsClosed.Value != 0);
            }
            if (e.EntityView.IsPublished.HasValue) {
                e.EntityView.IsCurrentAdvicePublished = (e.EntityView.IsPublished.Value != 0);
            }
        }
        
        /// <summary>
        /// Gets or sets a value that indicate to know if current advice is closed
        /// </summary>
        public bool IsCurrentAdviceClosed {
            get {
                return this.GetValue<bool>(IsCurrentAdviceClosedProperty);
            }
            set {
                this.SetValue<bool>(IsCurrentAdviceClosedProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets a value that indicate to know if the current advice is published
        /// </summary>
        public bool IsCurrentAdvicePublished {
            get {
                return this.GetValue<bool>(IsCurrentAdvicePublishedProperty);
            }
            set {
                this.SetValue<bool>(IsCurrentAdvicePublishedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the Id property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id {
            get {
                return this.GetValue<System.Guid>(IdProperty);
            }
            set {
                this.SetValue<System.Guid>(IdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the FarmId property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId {
            get {
                return this.GetValue<System.Guid>(FarmIdProperty);
            }
            set {
                this.SetValue<System.Guid>(FarmIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the HarvestYearId property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> HarvestYearId {
            get {
                return this.GetValue<System.Nullable<System.Guid>>(HarvestYearIdProperty);
            }
            set {
                this.SetValue<System.Nullable<System.Guid>>(HarvestYearIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the ThirdId property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId {
            get {
                return this.GetValue<System.Guid>(ThirdIdProperty);
            }
            set {
                this.SetValue<System.Guid>(ThirdIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsClosed property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsClosed {
            get {
                return this.GetValue<System.Nullable<short>>(IsClosedProperty);
            }
            set {
                this.SetValue<System.Nullable<short>>(IsClosedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsPublished property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsPublished {
            get {
                return this.GetValue<System.Nullable<short>>(IsPublishedProperty);
            }
            set {
                this.SetValue<System.Nullable<short>>(IsPublishedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the AdviceDate property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> AdviceDate {
            get {
                return this.GetValue<System.Nullable<System.DateTime>>(AdviceDateProperty);
            }
            set {
                this.SetValue<System.Nullable<System.DateTime>>(AdviceDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the ClosingDate property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> ClosingDate {
            get {
                return this.GetValue<System.Nullable<System.DateTime>>(ClosingDateProperty);
            }
            set {
                this.SetValue<System.Nullable<System.DateTime>>(ClosingDateProperty, value);
            }
        }

        /// <summary>
        /// Gets the value of the FertiAdvice property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator.FertiAdviceView FertiAdvice {
            get {
                return this.GetValue<Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator.FertiAdviceView>(FertiAdviceProperty);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsUpdated property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsUpdated {
            get {
                return this.GetValue<System.Nullable<short>>(IsUpdatedProperty);
            }
            set {
                this.SetValue<System.Nullable<short>>(IsUpdatedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the AdviceKind property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Advice.AdviceKind AdviceKind {
            get {
                return this.GetValue<Lanlavik.PV.Common.Advice.AdviceKind>(AdviceKindProperty);
            }
            set {
                this.SetValue<Lanlavik.PV.Common.Advice.AdviceKind>(AdviceKindProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the CompanyName property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CompanyName {
            get {
                return this.GetValue<string>(CompanyNameProperty);
            }
            set {
                this.SetValue<string>(CompanyNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the FarmName property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FarmName {
            get {
                return this.GetValue<string>(FarmNameProperty);
            }
            set {
                this.SetValue<string>(FarmNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the FarmCode property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FarmCode {
            get {
                return this.GetValue<string>(FarmCodeProperty);
            }
            set {
                this.SetValue<string>(FarmCodeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the PlotNumber property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> PlotNumber {
            get {
                return this.GetValue<System.Nullable<int>>(PlotNumberProperty);
            }
            set {
                this.SetValue<System.Nullable<int>>(PlotNumberProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the PlotSurface property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PlotSurface {
            get {
                return this.GetValue<System.Nullable<decimal>>(PlotSurfaceProperty);
            }
            set {
                this.SetValue<System.Nullable<decimal>>(PlotSurfaceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsCurrentAdviceInitialized property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsCurrentAdviceInitialized {
            get {
                return this.GetValue<System.Nullable<bool>>(IsCurrentAdviceInitializedProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsCurrentAdviceInitializedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsPreviousAdviceInitialized property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsPreviousAdviceInitialized {
            get {
                return this.GetValue<System.Nullable<bool>>(IsPreviousAdviceInitializedProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsPreviousAdviceInitializedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsCurrentAdviceFinished property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsCurrentAdviceFinished {
            get {
                return this.GetValue<System.Nullable<bool>>(IsCurrentAdviceFinishedProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsCurrentAdviceFinishedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsFarmstarValidated property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsFarmstarValidated {
            get {
                return this.GetValue<System.Nullable<bool>>(IsFarmstarValidatedProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsFarmstarValidatedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsAirinovValidated property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsAirinovValidated {
            get {
                return this.GetValue<System.Nullable<bool>>(IsAirinovValidatedProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsAirinovValidatedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the IsAbelioValidated property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsAbelioValidated {
            get {
                return this.GetValue<System.Nullable<bool>>(IsAbelioValidatedProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsAbelioValidatedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the ClosedBy property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ClosedBy {
            get {
                return this.GetValue<string>(ClosedByProperty);
            }
            set {
                this.SetValue<string>(ClosedByProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the NeedShowInitializationMessage property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> NeedShowInitializationMessage {
            get {
                return this.GetValue<System.Nullable<bool>>(NeedShowInitializationMessageProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(NeedShowInitializationMessageProperty, value);
            }
        }

        /// <summary>
        /// Gets the value of the ParcelsBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView ParcelsBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(ParcelsBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the FertilizerDiaryBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView FertilizerDiaryBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(FertilizerDiaryBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the FluxDeclarationBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView FluxDeclarationBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(FluxDeclarationBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the OADFertiBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView OADFertiBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(OADFertiBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the PACDeclarationBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView PACDeclarationBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(PACDeclarationBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the ManurePlanBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView ManurePlanBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(ManurePlanBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the SpreadingPlanMOBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView SpreadingPlanMOBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(SpreadingPlanMOBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the SpreadingPlanZNTBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView SpreadingPlanZNTBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(SpreadingPlanZNTBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the PhytoDiaryBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView PhytoDiaryBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(PhytoDiaryBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the EconomicMonitoringBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView EconomicMonitoringBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(EconomicMonitoringBenefitProperty);
            }
        }

        /// <summary>
        /// Gets the value of the TraceabilityBenefit property of this class.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView TraceabilityBenefit {
            get {
                return this.GetValue<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>(TraceabilityBenefitProperty);
            }
        }
    }
}
