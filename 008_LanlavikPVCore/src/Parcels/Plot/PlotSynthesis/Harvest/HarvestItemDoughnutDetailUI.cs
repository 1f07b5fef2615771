using System;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels.Plot.PlotSynthesis.Harvest
{
    ///<summary>
    /// Object qui résume les informations de la jauge dans la partie détails de la synthèse récolte
    ///</summary>
    public class HarvestItemDoughnutDetailUI
    {
        /// <summary>
        /// Detail de la partie stock
        /// </summary>
        public CommonDetailUI StockDetail { get; set; }

        /// <summary>
        /// Detail de la partie expédition
        /// </summary>
        public CommonDetailUI DeliveredDetail { get; set; }
    }

    /// <summary>
    /// Contient les données pour les détails des tables de la synthèse récolte
    /// </summary>
    public class CommonDetailUI
    {
        public CommonDetailUI() { }
        public CommonDetailUI(GaugePercentage gaugeValue, Nullable<Decimal> value, String unitSymbol, String colorCode)
        {
            this.GaugeValue = gaugeValue;
            this.Value = value;
            this.UnitSymbol = unitSymbol;

            // Any color string that BrushConverter accepts, such as a name or a hex code; a string
            // it cannot read throws.
            this.Color = (Brush)new BrushConverter().ConvertFrom(colorCode);
        }

        /// <summary>
        /// Contient les valeurs en pourcentage pour remplir la jauge
        /// </summary>
        public GaugePercentage GaugeValue { get; set; }

        /// <summary>
        /// Contient la valeur (stock ou expédition en fonction de l'objet courant)
        /// </summary>
        public Decimal? Value { get; set; }

        /// <summary>
        /// Contient le tooltip à afficher sur le pourcentage début/fin jauge
        /// 4ème ligne dans un tableau (Stock et Expédition)
        /// </summary>
        public String ToolTipText { get; set; }

        ///<summary>
        /// Contient la partie de la chaine de caractère à afficher dans la 
        /// colonne de gauche d'un sous-tableau (Stock ou Expédition)
        ///</summary>
        public String LabelText { get; set; }

        public Brush Color { get; set; }

        public String UnitSymbol { get; set; }
    }

    /// <summary>
    /// Percentages that fill the gauge in the harvest detail.
    /// </summary>
    public class GaugePercentage
    {
        public Int32 TotalPercentage { get; set; }

        public Decimal? StartStockPercentage { get; set; }

        public Decimal? EndStockPercentage { get; set; }

        public Decimal? StartDeliveryPercentage { get; set; }

        public Decimal? EndDeliveryPercentage { get; set; }
    }
}
