using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// These are the shared helpers for the synthesis views: merging, formatting, trend and unit
    /// selection.
    /// </summary>
    public static class OperationItemHelper
    {
        /// <summary>
        /// Stack OperationItemKind of destination list with OperationItemKind from source list
        /// </summary>
        /// <param name="destinationList"></param>
        /// <param name="operationItemVarieties"></param>
        public static void StackOperationItemKinds(ListView<OperationItemKindView> destinationList, ListView<OperationItemVarietyView> operationItemVarieties)
        {
            // Parcours de OperationItemVariety
            foreach (OperationItemVarietyView currentOperationItemVariety in operationItemVarieties)
            {
                // Parcours de OperationItemKind
                foreach (OperationItemKindView currentOperationItem in currentOperationItemVariety.OperationItemKinds)
                {
                    // Recherche de l'OperationItemKind identique dans destinationList
                    OperationItemKindView destinationOperationItem = destinationList.FirstOrDefault(o => o.OperationKindId == currentOperationItem.OperationKindId);

                    // Si l'OperationItemKind n'est pas présent dans la liste de destination, alors copie de l'élément du source 
                    if (destinationOperationItem == null)
                    {
                        // Copie de OperationItemKind 
                        destinationList.AddEntity(CloneableManager.DeepCopy(currentOperationItem.Entity));

                        // Récupération du OperationItemKind copié
                        OperationItemKindView copyOperationItemKind = destinationList.FirstOrDefault(o => o.OperationKindId == currentOperationItem.OperationKindId);

                        // Il manque des information à mettre à jour
                        if (copyOperationItemKind != null)
                            copyOperationItemKind.UpdateData(currentOperationItem.OperationDisplayedDataKind, 
                                                             currentOperationItem.Divider, 
                                                             currentOperationItem.GetAmountKindUnit());
                    }
                    // Sinon sommation des OperationItemKind
                    else
                    {
                        // Parcours des sous opérations
                        foreach (OperationItemSubKindView currentSubOperationItem in currentOperationItem.OperationItemSubKinds)
                        {
                            // Sub-operations are matched only by SubOperationId, and only inside
                            // an operation kind already present in the destination.
                            OperationItemSubKindView destinationSubOperationItem = destinationOperationItem.OperationItemSubKinds.FirstOrDefault(so => so.SubOperationId == currentSubOperationItem.SubOperationId);

                            // A sub-operation not yet in the destination is deep-copied, so later
                            // sums never alter the source variety's entity.
                            if (destinationSubOperationItem == null)
                            {
                                // Copie de OperationItemSubKind
                                destinationOperationItem.OperationItemSubKinds.AddEntity(CloneableManager.DeepCopy(currentSubOperationItem.Entity));

                                // Récupération du OperationItemSubKind copié
                                OperationItemSubKindView copySubOperationItemKind = destinationOperationItem.OperationItemSubKinds.FirstOrDefault(so => so.SubOperationId == currentSubOperationItem.SubOperationId);

                                // Il manque des information à mettre à jour
                                if (copySubOperationItemKind != null)
                                    copySubOperationItemKind.UpdateData(currentSubOperationItem.OperationDisplayedDataKind,
                                                                        currentSubOperationItem.Divider);
                            }
                            else
                            {
                                // Cost and duration are summed without starting an edit, so
                                // merging does not mark the destination as edited.
                                destinationSubOperationItem.SetValueWithoutEdit(OperationItemSubKindView.CostProperty, destinationSubOperationItem.Cost + currentSubOperationItem.Cost);
                                destinationSubOperationItem.SetValueWithoutEdit(OperationItemSubKindView.DurationProperty, destinationSubOperationItem.Duration + currentSubOperationItem.Duration);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Format the value to hours and minutes
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String FormatDataToTime(decimal data)
        {
            // Arrondi la donnée sur 2 chifres après la virgule
            decimal roundedData = decimal.Round(data, 2);
            // nombre d'heures
            int totalHours = (int)roundedData;
            // nombre de minutes
            double totalMinutes = (double)(roundedData - totalHours) * 60;
            // Formattage de l'affichage
            return String.Format(CultureInfo.CurrentCulture, "{0}h{1:00}", totalHours, totalMinutes);
        }

        /// <summary>
        /// Create a string of figures space for the left part of the data label
        /// This string is generated according to the current resolution
        /// Left-align the data : space the chars on the left until the string reach the selected length
        /// </summary>
        /// <param name="s">The label</param>
        /// <param name="finalLength">The length to reach for the label</param>
        /// <returns></returns>
        public static String FillWithFigureSpaces(String s, int finalLength)
        {
            // A null or empty label is returned unchanged and is not padded.
            if (String.IsNullOrEmpty(s))
                return s;

            // Longueur du label de la donnée
            int l = s.Length;

            // Labels already at or beyond the target length are returned as they are and never
            // truncated.
            if (l >= finalLength)
                return s;

            // Ajout des espaces nécessaires pour rendre la chaine de longueur Length
            for (int i = 0; i < finalLength - l; i++)
            {
                // U+2007 is the figure space, which is as wide as a digit. Padded labels therefore
                // line up with numbers in tabular fonts. The padding goes on the right, so the
                // text itself sits at the left.
                s += "\u2007";
            }
            return s;
        }

        /// <summary>
        /// Calcul de la tendance sur une entrée
        /// Calcul de coefficient par rapport à l'année précédente (avec prise en compte du nombre d'intrants)
        /// Si donnée y compris espace < donnée - 5%, affichage d'une flèche vers le bas.
        /// Si donnée y compris espace > donnée + 5%, affichage d'une flèche vers le haut.
        /// Sinon pas d'affichage
        /// </summary>
        /// <param name="ak">Type d'affichage de la donnée</param>
        /// <param name="data"></param>
        /// <param name="quantity"></param>
        /// <param name="surface"></param>
        /// <param name="previousData"></param>
        /// <param name="previousQuantity"></param>
        /// <param name="previousSurface"></param>
        /// <returns></returns>
        public static Int32? ComputeTrend(AmountKind ak,
                                          decimal data,
                                          decimal quantity,
                                          decimal surface,
                                          decimal previousData,
                                          decimal previousQuantity,
                                          decimal previousSurface)
        {
            // A trend only has meaning for normalised amounts. PerExploitation and any other kind
            // get null, which means no arrow.
            if (ak != AmountKind.PerPlotSurface && ak != AmountKind.PerYieldUnit)
                return null;

            // Variable qui contiendra le rapport en pourcentage avec l'année précédente
            decimal newValue = 0;

            // Variable qui contiendra la tendance (si -1, flèche dirigée vers le bas ; si 1, flèche dirigée vers le haut)
            int trend = 0;

            // Récupération des bonnes valeurs en fonction de l'AmountKind
            decimal currentDivider = (ak == AmountKind.PerYieldUnit) ? quantity : surface;
            // The divider must match the one used for the current year, otherwise the two ratios
            // would not be comparable.
            decimal previousDivider = (ak == AmountKind.PerYieldUnit) ? previousQuantity : previousSurface;

            // Si diviseur = 0 (st d'itk qui n'a pas saisi de quantité ou de surface, on laisse les données à 0)
            if (currentDivider == 0)
                data = 0;

            // A zero previous divider empties the previous data, so the ratio above never divides
            // by zero. A current value then counts as new data.
            if (previousDivider == 0)
                previousData = 0;

            // Ni data, ni previousData ne sont à 0
            if (data != 0 && previousData != 0)
            {
                // Both sides are normalised by their own divider before comparing, so the ratio is
                // per hectare or per yield unit. For example, 110 over 10 against 100 over 10
                // gives 110, which is a rise of 10 %.
                newValue = 100m * ((data / currentDivider) / (previousData / previousDivider));
            }
            // Pas de data mais des previousData
            else if (data == 0 && previousData != 0)
            {
                // With no current data but some previous data, this value is always at or below
                // 95, so the trend is a drop.
                newValue = decimal.MinValue;
            }
            // Pas de data mais pas de previousData
            else if (data == 0 && previousData == 0)
            {
                // When both years are empty, 100 falls in the neutral band and gives a trend of 0.
                newValue = 100;
            }
            // Des data mais pas de previousData
            else if (data != 0 && previousData == 0)
            {
                // With current data but no previous data, this value is always at or above 105, so
                // the trend is a rise.
                newValue = decimal.MaxValue;
            }

            // Calcul de la tendance
            // Supérieur ou égal à 5 %
            if (newValue >= 105)
            {
                // At 105 or above the trend is 1, the upward arrow. The 105 bound itself counts as
                // a rise.
                trend = 1;
            }
            // Inférieur ou égal à -5%
            else if (newValue <= 95)
            {
                // At 95 or below the trend is -1, the downward arrow. Anything strictly between 95
                // and 105 stays 0.
                trend = -1;
            }

            // The result is null only for kinds that are not normalised. Otherwise it is always
            // -1, 0 or 1.
            return trend;
        }

        /// <summary>
        /// Lighten the color used for the background color of the rectangle.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="percent"></param>
        /// <returns></returns>
        public static Brush LightenColorBrush(int color, double percent)
        {
            // BitConverter gives the bytes in machine order, which is little-endian on this
            // platform. For a 0xRRGGBB integer, byte 0 is blue, byte 1 is green and byte 2 is red.
            // The alpha byte is ignored.
            byte[] colorBytes = BitConverter.GetBytes(color);
            // Each channel is blended toward white: c*p + 255*(1-p). A percent of 1 keeps the
            // colour and 0 gives white. With 0.5, a channel of 0 becomes 127. Percent must stay in
            // 0..1 so the result fits in a byte.
            byte red = (byte)((colorBytes[2] * percent) + (255 - (percent * 255)));
            byte green = (byte)((colorBytes[1] * percent) + (255 - (percent * 255)));
            byte blue = (byte)((colorBytes[0] * percent) + (255 - (percent * 255)));
            // Full opacity is forced whatever the input's high byte holds.
            return new SolidColorBrush(Color.FromArgb((byte)255, red, green, blue));
        }

        /// <summary>
        /// Return the unit for an AmountKind
        /// </summary>
        /// <param name="amountKind"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static String GetAmountKindUnit(AmountKind amountKind, PlotSynthesisModule module)
        {
            // PerExploitation has no unit suffix, and any kind not listed also yields an empty
            // string.
            String amountKindUnit = String.Empty;
            switch (amountKind)
            {
                case AmountKind.PerExploitation:
                    amountKindUnit = String.Empty;
                    break;
                case AmountKind.PerPlotSurface:
                    amountKindUnit = module.GlobalValuePerPlotSurfaceUnitButtonContent;
                    break;
                case AmountKind.PerYieldUnit:
                    amountKindUnit = module.GlobalValuePerYieldUnitButtonContent;
                    break;
            }

            return amountKindUnit;
        }

        /// <summary>
        /// Divider for AmountKind
        /// </summary>
        /// <param name="amountKind"></param>
        /// <param name="surface"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public static Decimal ComputeDivider(AmountKind amountKind,
                                             Decimal surface,
                                             Decimal quantity)
        {
            // Kinds not listed return decimal.MinValue, which is a negative divider and not a
            // usable one. Callers should only pass the three known kinds.
            decimal dividerValue = decimal.MinValue;
            switch (amountKind)
            {
                case AmountKind.PerExploitation:
                    {
                        // Amounts for the whole farm are shown as they are, so the divider is 1.
                        dividerValue = 1;
                        break;
                    }
                case AmountKind.PerPlotSurface:
                    {
                        dividerValue = surface;
                        break;
                    }
                case AmountKind.PerYieldUnit:
                    {
                        dividerValue = quantity;
                        break;
                    }
            }

            return dividerValue;
        }
    }
}
