/*
 * Exposes an irrigation water analysis lookup entity to bindable UI code through four typed
 * properties and one computed display date. Each public property reads and writes through its
 * static EntityValueProperty descriptor via GetValue and SetValue, not through a backing field.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;

namespace Lanlavik.PV.Core.Action
{
    public class LookupIrrigationWaterAnalysisView : EntityViewBase<LookupIrrigationWaterAnalysis>
    {
        /// <summary>
        /// The descriptor is keyed by nameof(Id), so renaming the property keeps the descriptor and
        /// the property matched.
        /// </summary>
        public static readonly EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, Guid> IdProperty = new EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, Guid>(nameof(Id));
        public Guid Id
        {
            get => GetValue<Guid>(IdProperty);
            set => SetValue(IdProperty, value);
        }

        public static readonly EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, DateTime> AnalysisDateProperty = new EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, DateTime>(nameof(AnalysisDate));
        public DateTime AnalysisDate
        {
            get => GetValue(AnalysisDateProperty);
            set => SetValue(AnalysisDateProperty, value);
        }

        public static readonly EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, string> NameProperty = new EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, string>(nameof(Name));
        public string Name
        {
            get => GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public static readonly EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, string> NumberProperty = new EntityValueProperty<LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, string>(nameof(Number));
        public string Number
        {
            get => GetValue(NumberProperty);
            set => SetValue(NumberProperty, value);
        }

        /// <summary>
        /// The DependOn attributes name AnalysisDate and Id as inputs of this computed value. A row
        /// whose Id is Guid.Empty shows no date, so such an entry displays a blank cell, while any
        /// other Id shows AnalysisDate unchanged.
        /// </summary>
        [DependOn(nameof(AnalysisDate))]
        [DependOn(nameof(Id))]
        public DateTime? AnalysisDateDisplay => Id == Guid.Empty ? (DateTime?)null : AnalysisDate;
    }
}
