using Lanlavik.Data;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam
{
    public class FarmLaborTeamView : EntityViewBase<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam>
    {
        #region Property descriptors


        /// <summary>
        /// The description for the FarmLaborTeamView <see cref="IEntityInstanceProperty"/>
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView> FarmLaborTeamViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView>();/// <summary>
                                                                                                                                                                                             /// The description for the Id <see cref="IEntityValueProperty{Guid}"/>
                                                                                                                                                                                             /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.Guid>("Id");/// <summary>
                                                                                                                                                                                                  /// The description for the Name <see cref="IEntityValueProperty{String}"/>
                                                                                                                                                                                                  /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.String> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.String>("Name");/// <summary>
                                                                                                                                                                                                                  /// The description for the Comment <see cref="IEntityValueProperty{String}"/>
                                                                                                                                                                                                                  /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.String> CommentProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.String>("Comment");/// <summary>
                                                                                                                                                                                                             /// The description for the IsVisible <see cref="IEntityValueProperty{Nullable Boolean}"/>
                                                                                                                                                                                                             /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.Nullable<bool>> IsVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.Nullable<bool>>("IsVisible");/// <summary>
                                                                                                                                                                                                                                        /// The description for the FarmGroupId <see cref="IEntityValueProperty{Guid}"/>
                                                                                                                                                                                                                                        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.Guid> FarmGroupIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, System.Guid>("FarmGroupId");/// <summary>
                                                                                                                                                                                                                       /// The description for the Compositions <see cref="IListProperty{List FarmLaborTeamCompositionView}"/>
                                                                                                                                                                                                                       /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, FarmLaborTeamComposition, FarmLaborTeamCompositionView> CompositionsProperty = new EntityListProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, FarmLaborTeamComposition, FarmLaborTeamCompositionView>("Compositions");
        #endregion


        /// <summary>
        /// The description for the CurrentHarvestYearId <see cref="IViewValueProperty{Guid}"/>
        /// </summary>
        public static readonly ViewValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, Guid> CurrentHarvestYearIdProperty = new ViewValueProperty<Lanlavik.PV.Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, Guid>(nameof(CurrentHarvestYearId));

        static FarmLaborTeamView()
        {
            CompositionsProperty.CurrentItemChange += CompositionsProperty_CurrentItemChange;
        }

        public FarmLaborTeamView()
        {
            NameProperty.MaxLength = 35;
            CommentProperty.MaxLength = 500;
        }

        private static void CompositionsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<FarmLaborTeamCompositionView> e)
        {
            if (e.NewCurrentItem != null)
            {
                ((FarmLaborTeamView)e.EntityView).CurrentHarvestYearId = e.NewCurrentItem.HarvestYearId;
            }
        }

        public Guid CurrentHarvestYearId
        {
            get => GetValue<Guid>(CurrentHarvestYearIdProperty);
            set => SetValue<Guid>(CurrentHarvestYearIdProperty, value);
        }


        #region Properties


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get { return this.GetValue<System.Guid>(IdProperty); }
            set { this.SetValue<System.Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Name
        {
            get { return this.GetValue<System.String>(NameProperty); }
            set { this.SetValue<System.String>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Comment
        {
            get { return this.GetValue<System.String>(CommentProperty); }
            set { this.SetValue<System.String>(CommentProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsVisible
        {
            get { return this.GetValue<System.Nullable<bool>>(IsVisibleProperty); }
            set { this.SetValue<System.Nullable<bool>>(IsVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmGroupId
        {
            get { return this.GetValue<System.Guid>(FarmGroupIdProperty); }
            set { this.SetValue<System.Guid>(FarmGroupIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<FarmLaborTeamCompositionView> Compositions
        {
            get { return this.GetValue<ListView<FarmLaborTeamCompositionView>>(CompositionsProperty); }
        }

        [DependOn(nameof(FarmGroupId))]
        public RightType CompositionTabItemRight => GuidHelper.IsNullOrEmpty(FarmGroupId) ? RightType.Disabled : RightType.Normal;

        [DependOn(nameof(IsAdding))]
        public RightType FarmGroupRightType => IsAdding ? RightType.Normal : RightType.Disabled;
        #endregion
    }
}
