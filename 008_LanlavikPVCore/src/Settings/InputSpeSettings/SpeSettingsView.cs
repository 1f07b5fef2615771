using Lanlavik.ComponentModel;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Settings.InputSpeSettings
{
    public class SpeSettingsView : EntityViewBase<SpeSettings>
    {
        #region Constructors

        #endregion

        #region Properties

        private DynamicRowCollection _distanceHandledGrid;

        public DynamicRowCollection DistanceHandledGrid
        {
            get { return _distanceHandledGrid; }
            private set
            {
                if (_distanceHandledGrid == value)
                    return;

                _distanceHandledGrid = value;
                RaisePropertyChanged(nameof(DistanceHandledGrid));
            }
        }

        private DynamicRowCollection _distanceUnhandledGrid;

        public DynamicRowCollection DistanceUnhandledGrid
        {
            get { return _distanceUnhandledGrid; }
            private set
            {
                if (_distanceUnhandledGrid == value)
                    return;

                _distanceUnhandledGrid = value;
                RaisePropertyChanged(nameof(DistanceUnhandledGrid));
            }
        }

        private DynamicRowCollection _exclusionAbilityGrid;

        public DynamicRowCollection ExclusionAbilityGrid
        {
            get { return _exclusionAbilityGrid; }
            private set
            {
                if (_exclusionAbilityGrid == value)
                    return;

                _exclusionAbilityGrid = value;
                RaisePropertyChanged(nameof(ExclusionAbilityGrid));
            }
        }

        #endregion

        #region Static constructor and fields

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SpeSettings, SpeSettingsView> SpeSettingsViewInstance;
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpeSettings, SpeSettingsView, System.Guid> IdProperty;
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId
        {
            get { return GetValue(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpeSettings, SpeSettingsView, System.Guid> FarmIdProperty;
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<ExclusionParameterDistanceView> DistanceHandled
        {
            get { return GetValue(DistanceHandledProperty); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<SpeSettings, SpeSettingsView, ExclusionParameterDistance, ExclusionParameterDistanceView> DistanceHandledProperty;
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<ExclusionParameterExcludedView> DistanceUnhandled
        {
            get { return GetValue(DistanceUnhandledProperty); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<SpeSettings, SpeSettingsView, ExclusionParameterExcluded, ExclusionParameterExcludedView> DistanceUnhandledProperty;
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsSNATakenAccount
        {
            get { return GetValue(IsSNATakenAccountProperty); }
            set { SetValue(IsSNATakenAccountProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpeSettings, SpeSettingsView, System.Nullable<System.Boolean>> IsSNATakenAccountProperty;
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Parcels.Plot.SPESettingsKind SPESettingsKind
        {
            get { return GetValue(SPESettingsKindProperty); }
            set { SetValue(SPESettingsKindProperty, value); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpeSettings, SpeSettingsView, Lanlavik.PV.Common.Parcels.Plot.SPESettingsKind> SPESettingsKindProperty;
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<ExclusionAbilityParameterView> AbilityExclusion
        {
            get { return GetValue(AbilityExclusionProperty); }
        }
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<SpeSettings, SpeSettingsView, ExclusionAbilityParameter, ExclusionAbilityParameterView> AbilityExclusionProperty;

        static SpeSettingsView()
        {
            SpeSettingsViewInstance = new EntityInstanceProperty<SpeSettings, SpeSettingsView>();
            IdProperty = new EntityValueProperty<SpeSettings, SpeSettingsView, System.Guid>("Id");
            FarmIdProperty = new EntityValueProperty<SpeSettings, SpeSettingsView, System.Guid>("FarmId");
            DistanceHandledProperty = new EntityListProperty<SpeSettings, SpeSettingsView, ExclusionParameterDistance, ExclusionParameterDistanceView>("DistanceHandled");
            DistanceUnhandledProperty = new EntityListProperty<SpeSettings, SpeSettingsView, ExclusionParameterExcluded, ExclusionParameterExcludedView>("DistanceUnhandled");
            IsSNATakenAccountProperty = new EntityValueProperty<SpeSettings, SpeSettingsView, System.Nullable<System.Boolean>>("IsSNATakenAccount");
            SPESettingsKindProperty = new EntityValueProperty<SpeSettings, SpeSettingsView, Lanlavik.PV.Common.Parcels.Plot.SPESettingsKind>("SPESettingsKind");
            AbilityExclusionProperty = new EntityListProperty<SpeSettings, SpeSettingsView, ExclusionAbilityParameter, ExclusionAbilityParameterView>("AbilityExclusion");

            SpeSettingsViewInstance.Initialized += SpeSettingsViewInstance_Initialized;
        }

        private static void SpeSettingsViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<SpeSettings, SpeSettingsView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.CurrentItemChanged)
                return;
            e.EntityView.UpdateGrids();
        }

        #endregion

        private void UpdateGrids()
        {
            var ps = SettingsManager.GetSettings<PlotSettings>();
            DistanceHandledGrid = CreateDistanceHandledGrid(ps);
            DistanceUnhandledGrid = CreateDistanceUnhandledGrid(ps);
            ExclusionAbilityGrid = CreateExclusionAbilityGrid(ps);
        }

        private DynamicRowCollection CreateExclusionAbilityGrid(PlotSettings ps)
        {
            var grid = new DynamicRowCollection();

            if (AbilityExclusion == null)
            {
                return grid;
            }

            DynamicRow row = null;
            ExclusionAbilityParameterView prevItem = null;

            foreach (var item in AbilityExclusion.OrderBy(item => item.Entity, new LambdaComparer<ExclusionAbilityParameter>(Compare)))
            {
                if (prevItem == null || prevItem.Ability != item.Ability)
                {
                    row = new DynamicRow(((int)item.Ability).ToString(CultureInfo.InvariantCulture));
                    grid.Add(row);
                }

                if (IsHandled(ps, item.SpeKindId))
                {
                    var cell = new IsAbilityExcludedCell(item) { Title = GetSpe(item.SpeKindId).Name };

                    row.AddCell(cell);
                }
                prevItem = item;
            }

            return grid;
        }

        private DynamicRowCollection CreateDistanceHandledGrid(PlotSettings ps)
        {
            var grid = new DynamicRowCollection();

            DynamicRow row = null;
            ExclusionParameterDistanceView prevItem = null;

            foreach (var item in DistanceHandled.OrderBy(item => item.Entity, new LambdaComparer<ExclusionParameterBase>(Compare)))
            {
                if (prevItem == null || prevItem.ObjectBusinessKindId != item.ObjectBusinessKindId)
                {
                    row = new DynamicRow(GetObjectBusinessKind(item.ObjectBusinessKindId).Name);
                    grid.Add(row);
                }

                if (IsHandled(ps, item.SpeKindId))
                {
                    var cell = new DistanceCell(item) { Title = GetSpe(item.SpeKindId).Name };

                    row.AddCell(cell);
                }
                prevItem = item;
            }

            return grid;
        }

        private DynamicRowCollection CreateDistanceUnhandledGrid(PlotSettings ps)
        {
            var grid = new DynamicRowCollection();

            DynamicRow row = null;
            ExclusionParameterExcludedView prevItem = null;

            foreach (var item in DistanceUnhandled.OrderBy(item => item.Entity, new LambdaComparer<ExclusionParameterBase>(Compare)))
            {
                if (prevItem == null || prevItem.ObjectBusinessKindId != item.ObjectBusinessKindId)
                {
                    row = new DynamicRow(GetObjectBusinessKind(item.ObjectBusinessKindId).Name);
                    grid.Add(row);
                }

                if (IsHandled(ps, item.SpeKindId))
                {
                    var cell = new IsExcludedCell(item) { Title = GetSpe(item.SpeKindId).Name };

                    row.AddCell(cell);
                }
                prevItem = item;
            }

            return grid;
        }

        private Lanlavik.PV.Common.Parcels.Plot.SPEKind GetSpe(Guid id)
        {
            return Module.InstanceFor(SpeKindDataProvider.Description).Content[id];
        }

        private ObjectBusinessKind GetObjectBusinessKind(Guid id)
        {
            return Module.InstanceFor(ObjectBusinessKindDataProvider.Description).Content[id];
        }

        private int Compare(ExclusionParameterBase x, ExclusionParameterBase y)
        {
            return x.ObjectBusinessKindId != y.ObjectBusinessKindId
                ? GetObjectBusinessKind(x.ObjectBusinessKindId).ObjectKind - GetObjectBusinessKind(y.ObjectBusinessKindId).ObjectKind
                : GetSpe(x.SpeKindId).Kind - GetSpe(y.SpeKindId).Kind;
        }

        private int Compare(ExclusionAbilityParameter x, ExclusionAbilityParameter y)
        {
            return x.Ability != y.Ability
                ? -(x.Ability - y.Ability)
                : GetSpe(x.SpeKindId).Kind - GetSpe(y.SpeKindId).Kind;
        }

        private bool IsHandled(PlotSettings ps, Guid speKindId)
        {
            return SpeSettingsRule.IsHandled(ps, GetSpe(speKindId));
        }
    }
}
