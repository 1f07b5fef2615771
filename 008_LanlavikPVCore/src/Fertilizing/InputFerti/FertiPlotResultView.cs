using System;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public class FertiPlotResultView<T> : EntityViewBase<T>
        where T : Common.Fertilizing.FertiPlotResult
    {
        #region Declaration of properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, FertiPlotResultView<T>> FertiPlotResultViewInstance =
                new EntityInstanceProperty<T, FertiPlotResultView<T>>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, Guid>
            FertiMethodIdProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, Guid>("FertiMethodId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, string>
            MainFormulaCodeProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, string>("MainFormulaCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, decimal?>
            DoseBeforeIntakeProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, decimal?>("DoseBeforeIntake");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, decimal?>
            OrganicIntakeDoseProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, decimal?>("OrganicIntakeDose");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, decimal?>
            MineralIntakeDoseProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, decimal?>("MineralIntakeDose");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, decimal?>
            DoseAfterIntakeProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, decimal?>("DoseAfterIntake");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, string>
            MethodCodeProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, string>("MethodCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, decimal?>
            InclusiveDoseBeforeIntakeCropProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, decimal?>("InclusiveDoseBeforeIntakeCrop");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, bool?>
            HasMethodChangedProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, bool?>("HasMethodChanged");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, FertiPlotResultView<T>, bool?>
            IsToBeInitializedProperty =
                new EntityValueProperty<T, FertiPlotResultView<T>, bool?>("IsToBeInitialized");

        #endregion

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FertiMethodId
        {
            get
            {
                return (Guid)GetValue<Guid>(FertiMethodIdProperty);
            }
            set
            {
                Guid castedValue = value;
                SetValue<Guid>(FertiMethodIdProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MainFormulaCode
        {
            get
            {
                return (string)GetValue<string>(MainFormulaCodeProperty);
            }
            set
            {
                string castedValue = value;
                SetValue<string>(MainFormulaCodeProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? DoseBeforeIntake
        {
            get
            {
                return (decimal?)GetValue<decimal?>(DoseBeforeIntakeProperty);
            }
            set
            {
                decimal? castedValue = value;
                SetValue<decimal?>(DoseBeforeIntakeProperty, castedValue);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? OrganicIntakeDose
        {
            get
            {
                return (decimal?)GetValue<decimal?>(OrganicIntakeDoseProperty);
            }
            set
            {
                decimal? castedValue = value;
                SetValue<decimal?>(OrganicIntakeDoseProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MineralIntakeDose
        {
            get
            {
                return (decimal?)GetValue<decimal?>(MineralIntakeDoseProperty);
            }
            set
            {
                decimal? castedValue = value;
                SetValue<decimal?>(MineralIntakeDoseProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? DoseAfterIntake
        {
            get
            {
                return (decimal?)GetValue<decimal?>(DoseAfterIntakeProperty);
            }
            set
            {
                decimal? castedValue = value;
                SetValue<decimal?>(DoseAfterIntakeProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MethodCode
        {
            get
            {
                return (string)GetValue<string>(MethodCodeProperty);
            }
            set
            {
                string castedValue = value;
                SetValue<string>(MethodCodeProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? InclusiveDoseBeforeIntakeCrop
        {
            get
            {
                return (decimal?)GetValue<decimal?>(InclusiveDoseBeforeIntakeCropProperty);
            }
            set
            {
                decimal? castedValue = value;
                SetValue<decimal?>(InclusiveDoseBeforeIntakeCropProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? HasMethodChanged
        {
            get
            {
                return (bool?)GetValue<bool?>(HasMethodChangedProperty);
            }
            set
            {
                bool? castedValue = value;
                SetValue<bool?>(HasMethodChangedProperty, castedValue);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsToBeInitialized
        {
            get
            {
                return (bool?)GetValue<bool?>(IsToBeInitializedProperty);
            }
            set
            {
                bool? castedValue = value;
                SetValue<bool?>(IsToBeInitializedProperty, castedValue);
            }
        }
    }
}
