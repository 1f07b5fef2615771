using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling.InputFertiCeilingSummary;

/// <summary>
/// UI d'un résumé des doses d'entrée avec les plafonds réglementaires associés
/// </summary>
public class FertiCeilingSummaryView : EntityViewBase<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingSummary>
{
    #region Propriétés privées

    /// <summary>
    /// Nombre de décimal à prendre en compte
    /// </summary>
    private int _decimalNumber;

    /// <summary>
    /// Dose Organique d'azote
    /// </summary>
    private decimal OrgaNIntakeDoseValue => GetIntakeDose(FertiElements.N, FertilizerKinds.Organic);

    /// <summary>
    /// Dose Organique de phosphore
    /// </summary>
    private decimal OrgaPIntakeDoseValue => GetIntakeDose(FertiElements.P, FertilizerKinds.Organic);

    /// <summary>
    /// Dose Organique de potassium
    /// </summary>
    private decimal OrgaKIntakeDoseValue => GetIntakeDose(FertiElements.K, FertilizerKinds.Organic);

    /// <summary>
    /// Dose minérale d'azote
    /// </summary>
    private decimal MinNIntakeDoseValue => GetIntakeDose(FertiElements.N, FertilizerKinds.Mineral);

    /// <summary>
    /// Dose minérale de phosphore
    /// </summary>
    private decimal MinPIntakeDoseValue => GetIntakeDose(FertiElements.P, FertilizerKinds.Mineral);

    /// <summary>
    /// Dose minérale de potassium
    /// </summary>
    private decimal MinKIntakeDoseValue => GetIntakeDose(FertiElements.K, FertilizerKinds.Mineral);

    /// <summary>
    /// Dose Organique + minérale d'azote
    /// </summary>
    private decimal OrgaMinNIntakeDoseValue => OrgaNIntakeDoseValue + MinNIntakeDoseValue;

    /// <summary>
    /// Dose Organique + minérale de phosphore
    /// </summary>
    private decimal OrgaMinPIntakeDoseValue => OrgaPIntakeDoseValue + MinPIntakeDoseValue;

    /// <summary>
    /// Dose Organique + minérale de potassium
    /// </summary>
    private decimal OrgaMinKIntakeDoseValue => OrgaKIntakeDoseValue + MinKIntakeDoseValue;


    #endregion

    #region Propriétés publiques

    /// <summary>
    /// Affichage de la Dose Organique d'azote au format "total dose / Plafond"
    /// </summary>
    public string OrgaNIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].OrganicN, OrgaNIntakeDoseValue);

    /// <summary>
    /// Affichage de la dose organique de phosphore au format "total dose / Plafond"
    /// </summary>
    public string OrgaPIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].OrganicP, OrgaPIntakeDoseValue);

    /// <summary>
    /// Affichage de la Dose Organique de potassium au format "total dose / Plafond"
    /// </summary>
    public string OrgaKIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].OrganicK, OrgaKIntakeDoseValue);

    /// <summary>
    /// Affichage de la Dose minérale d'azote au format "total dose / Plafond"
    /// </summary>
    public string MinNIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].MineralN, MinNIntakeDoseValue);

    /// <summary>
    /// Affichage de la Dose minérale de phosphore au format "total dose / Plafond"
    /// </summary>
    public string MinPIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].MineralP, MinPIntakeDoseValue);

    /// <summary>
    /// Affichage de la Dose minérale de potassium au format "total dose / Plafond"
    /// </summary>
    public string MinKIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].MineralK, MinKIntakeDoseValue);

    /// <summary>
    /// Affichage de la Dose Organique + minérale d'azote au format "total dose / Plafond"
    /// </summary>
    public string OrgaMinNIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].TotalN, OrgaMinNIntakeDoseValue);

    /// <summary>
    /// Affichage de la Dose Organique + minérale de phosphore au format "total dose / Plafond"
    /// </summary>
    public string OrgaMinPIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].TotalP, OrgaMinPIntakeDoseValue);

    /// <summary>
    /// Affichage de la Dose Organique + minérale de potassium au format "total dose / Plafond"
    /// </summary>
    public string OrgaMinKIntakeAndFertiCeilingValue => FertiCeilingRule.GetIntakeFertiCeiling(FertiCeiling.FertiCeilingCropGroups[0].TotalK, OrgaMinKIntakeDoseValue);


    /// <summary>
    /// Indique si les valeurs Org d'azote Total doivent être affiché en rouge
    /// </summary>        
    public SolidColorBrush OrgaNIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].OrganicN, OrgaNIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Org de phosphore Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush OrgaPIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].OrganicP, OrgaPIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Org de potassium Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush OrgaKIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].OrganicK, OrgaKIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Min d'azote Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush MinNIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].MineralN, MinNIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Min de phosphore Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush MinPIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].MineralP, MinPIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Min de potassium Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush MinKIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].MineralK, MinKIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Org + Min d'azote Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush OrgaMinNIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].TotalN, OrgaMinNIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Org + Min de phosphore Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush OrgaMinPIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].TotalP, OrgaMinPIntakeDoseValue);

    /// <summary>
    /// Indique si les valeurs Org + Min de potassium Total doivent être affiché en rouge
    /// </summary>
    public SolidColorBrush OrgaMinKIntakeAndFertiCeilingForeground => GetFertiCelingForeground(FertiCeiling.FertiCeilingCropGroups[0].TotalK, OrgaMinKIntakeDoseValue);


    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose Organique azotée du résumé des doses d'entrées
    /// </summary>        
    public FontWeight OrgaNIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].OrganicN, OrgaNIntakeDoseValue);

    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose Organique phosphorée du résumé des doses d'entrées
    /// </summary>
    public FontWeight OrgaPIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].OrganicP, OrgaPIntakeDoseValue);
    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose Organique potassique du résumé des doses d'entrées
    /// </summary>
    public FontWeight OrgaKIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].OrganicK, OrgaKIntakeDoseValue);

    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose minérale azotée du résumé des doses d'entrées
    /// </summary>        
    public FontWeight MinNIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].MineralN, MinNIntakeDoseValue);

    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose minérale phosphorée du résumé des doses d'entrées
    /// </summary>
    public FontWeight MinPIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].MineralP, MinPIntakeDoseValue);
    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose minérale potassique du résumé des doses d'entrées
    /// </summary>
    public FontWeight MinKIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].MineralK, MinKIntakeDoseValue);

    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose Organique + minérale azotée dans le résumé des doses d'entrées
    /// </summary>        
    public FontWeight OrgaMinNIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].TotalN, OrgaMinNIntakeDoseValue);

    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose Organique + minérale phosphorée dans le résumé des doses d'entrées
    /// </summary>
    public FontWeight OrgaMinPIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].TotalP, OrgaMinPIntakeDoseValue);

    /// <summary>
    /// Détermine la Fontweight (bold ou normal) de la dose Organique + minérale potassique dans le résumé des doses d'entrées
    /// </summary>
    public FontWeight OrgaMinKIntakeAndFertiCeilingFontWeight => GetFertiCeilingFontWeight(FertiCeiling.FertiCeilingCropGroups[0].TotalK, OrgaMinKIntakeDoseValue);

    #endregion

    #region Méthodes privées

    /// <summary>
    /// Retourne la dose d'entrée à afficher
    /// </summary>
    /// <param name="fertiElement">Elément d'engrais</param>
    /// <param name="fertilizerKind">Type d'engrais</param>
    /// <returns>Dose d'entréé à afficher</returns>
    private decimal GetIntakeDose(FertiElements fertiElement, FertilizerKinds fertilizerKind)
    {
        decimal result = default;
        if (TotalIntakeDoses != null)
        {
            //On recherche la dose totale corresppondant aux criteres choisis
            var TotalIntakeDose = TotalIntakeDoses.FirstOrDefault(item => item.FertiElements == fertiElement && item.FertilizerKind == fertilizerKind && item.IntakeDoseKind == IntakeDoseKinds.PerAction);

            //Si cette dose existe, on récupère la valeur en l'arrondissant au nombre de décimales
            if (TotalIntakeDose != null)
            {
                if (TotalIntakeDose.IntakeDoseValue.HasValue)
                {
                    result = System.Math.Round(TotalIntakeDose.IntakeDoseValue.Value, _decimalNumber);
                }
            }
        }
        return result;
    }

    /// <summary>
    ///  Détermine la couleur de l'affichage pour le total dose entrée et plafond.
    /// </summary>
    /// <param name="fertiCeilingValue"></param>
    /// <param name="intakeDose"></param>
    /// <returns>Rouge si le total dose entrée est supérieur au plafond sinon noir</returns>
    private static SolidColorBrush GetFertiCelingForeground(int? fertiCeilingValue, decimal intakeDose)
    {
        if (FertiCeilingRule.IsExceededIntakeDose(fertiCeilingValue, intakeDose))
        {
            return Brushes.Red;
        }

        return Brushes.Black;
    }

    /// <summary>
    ///  Détermine la Fontweight (bold ou normal) du texte pour le total dose entrée et plafond.
    /// </summary>
    /// <param name="fertiCeilingValue">Plafond</param>
    /// <param name="intakeDose">Dose d'entrée</param>
    /// <returns>Gras si le total dose entrée est supérieur au plafond sinon normal</returns>
    public static FontWeight GetFertiCeilingFontWeight(int? fertiCeilingValue, decimal intakeDose)
    {
        if (FertiCeilingRule.IsExceededIntakeDose(fertiCeilingValue, intakeDose))
        {
            return FontWeights.Bold;
        }
        else
        {
            return FontWeights.Normal;
        }
    }

    #endregion

    #region Propriétés de l'entité

    /// <summary>
    /// Plafond réglementaire associé
    /// </summary>
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public FertiCeilingView FertiCeiling => GetValue<FertiCeilingView>(FertiCeilingProperty);

    /// <summary>
    /// Doses d'entrée totales
    /// </summary>
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public ListView<IntakeDoseView> TotalIntakeDoses => GetValue<ListView<IntakeDoseView>>(TotalIntakeDosesProperty);

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingSummary, FertiCeilingSummaryView> FertiCeilingSummaryViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingSummary, FertiCeilingSummaryView>();

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingSummary, FertiCeilingSummaryView, Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeiling, FertiCeilingView> FertiCeilingProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingSummary, FertiCeilingSummaryView, Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeiling, FertiCeilingView>("FertiCeiling");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityListProperty<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingSummary, FertiCeilingSummaryView, Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView> TotalIntakeDosesProperty = new EntityListProperty<Lanlavik.PV.Common.Fertilizing.FertiCeiling.FertiCeilingSummary, FertiCeilingSummaryView, Lanlavik.PV.Common.Fertilizing.IntakeDose, IntakeDoseView>("TotalIntakeDoses");

    #endregion
}
