using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling.InputFertiCeilingSummary;

/// <summary>
/// UI pour la dose d'entrée fertilisants
/// </summary>
public class IntakeDoseView : EntityViewBase<Lanlavik.PV.Common.Fertilizing.IntakeDose>
{
    /// <summary>
    /// Type de dose d'entrée
    /// </summary>
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public IntakeDoseKinds IntakeDoseKind
    {
        get => GetValue<IntakeDoseKinds>(IntakeDoseKindProperty);
        set => SetValue<IntakeDoseKinds>(IntakeDoseKindProperty, value);
    }

    /// <summary>
    /// Type d'engrais
    /// </summary>
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public FertilizerKinds FertilizerKind
    {
        get => GetValue<FertilizerKinds>(FertilizerKindProperty);
        set => SetValue<FertilizerKinds>(FertilizerKindProperty, value);
    }

    /// <summary>
    /// Elément d'engrais
    /// </summary>
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public FertiElements FertiElements
    {
        get => GetValue<FertiElements>(FertiElementsProperty);
        set => SetValue<FertiElements>(FertiElementsProperty, value);
    }

    /// <summary>
    /// Statut de l'intervention
    /// </summary>
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public ActionStatuses ActionStatus
    {
        get => GetValue<ActionStatuses>(ActionStatusProperty);
        set => SetValue<ActionStatuses>(ActionStatusProperty, value);
    }

    /// <summary>
    /// Valeur de la dose d'entrée
    /// </summary>
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public decimal? IntakeDoseValue
    {
        get => GetValue<decimal?>(IntakeDoseValueProperty);
        set => SetValue<decimal?>(IntakeDoseValueProperty, value);
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView> IntakeDoseViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView>();

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, IntakeDoseKinds> IntakeDoseKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, IntakeDoseKinds>("IntakeDoseKind");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, FertilizerKinds> FertilizerKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, FertilizerKinds>("FertilizerKind");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, FertiElements> FertiElementsProperty = new EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, FertiElements>("FertiElements");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, ActionStatuses> ActionStatusProperty = new EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, ActionStatuses>("ActionStatus");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, decimal?> IntakeDoseValueProperty = new EntityValueProperty<Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView, decimal?>("IntakeDoseValue");
}
