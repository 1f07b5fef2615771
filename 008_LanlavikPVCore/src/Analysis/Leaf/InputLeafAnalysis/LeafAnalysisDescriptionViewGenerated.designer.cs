namespace Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis
{
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>Vue des données de <see cref="LeafAnalysisDescription"/>.</summary>
    partial class LeafAnalysisDescriptionView
    {
        /// <summary>Description de <see cref="LeafAnalysisDescriptionViewInstance"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView> LeafAnalysisDescriptionViewInstance = new EntityInstanceProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView>();

        /// <summary>Description de <see cref="AnalysisDate"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<System.DateTime>> AnalysisDateProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<System.DateTime>>("AnalysisDate");

        /// <summary>Description de <see cref="CollectDate"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<System.DateTime>> CollectDateProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<System.DateTime>>("CollectDate");

        /// <summary>Description de <see cref="Name"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, string> NameProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, string>("Name");

        /// <summary>Description de <see cref="Number"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, string> NumberProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, string>("Number");

        /// <summary>Description de <see cref="Comment"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, string> CommentProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, string>("Comment");

        /// <summary>Description de <see cref="FarmGroupId"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Guid> FarmGroupIdProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Guid>("FarmGroupId");

        /// <summary>Description de <see cref="LaboratoryId"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<System.Guid>> LaboratoryIdProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<System.Guid>>("LaboratoryId");

        /// <summary>Description de <see cref="IsVisible"/>.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<bool>> IsVisibleProperty = new EntityValueProperty<LeafAnalysisDescription, LeafAnalysisDescriptionView, System.Nullable<bool>>("IsVisible");


        /// <summary>Date d'analyse.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> AnalysisDate
        {
            get { return this.GetValue(AnalysisDateProperty); }
            set { this.SetValue(AnalysisDateProperty, value); }
        }

        /// <summary>Date de collecte.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> CollectDate
        {
            get { return this.GetValue(CollectDateProperty); }
            set { this.SetValue(CollectDateProperty, value); }
        }

        /// <summary>Nom de la mesure.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }

        /// <summary>Numéro de la mesure.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Number
        {
            get { return this.GetValue(NumberProperty); }
            set { this.SetValue(NumberProperty, value); }
        }

        /// <summary>Commentaire.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            get { return this.GetValue(CommentProperty); }
            set { this.SetValue(CommentProperty, value); }
        }

        /// <summary>Identifiant du groupe d'exploitation propriétaire.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmGroupId
        {
            get { return this.GetValue(FarmGroupIdProperty); }
            set { this.SetValue(FarmGroupIdProperty, value); }
        }

        /// <summary>Identifiant du laboratoire.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> LaboratoryId
        {
            get { return this.GetValue(LaboratoryIdProperty); }
            set { this.SetValue(LaboratoryIdProperty, value); }
        }

        /// <summary>Filtre de visibilité (affectant le Client)</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsVisible
        {
            get { return this.GetValue(IsVisibleProperty); }
            set { this.SetValue(IsVisibleProperty, value); }
        }
    }
}
