using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Holds one farm's fertilizer balance indicators for nitrogen, phosphorus and potassium. Every
    /// quantity is nullable, so a null means no value was computed or loaded, which is not the same
    /// as zero. Code that sums or compares these values must treat null separately and not fold it
    /// into zero.
    /// </summary>
    public class EnvironnementIndicatorsData
    {
        /// <summary>
        /// Total nitrogen produced, unit not stated here. Unlike the import and export fields
        /// below, the total and controllable produced values have no unit written down, so check
        /// the source before mixing them with kg values.
        /// </summary>
        public decimal? N_total_produit { get; set; }

        public decimal? P_total_produit { get; set; }

        public decimal? K_total_produit { get; set; }

        /// <summary>
        /// The controllable share of produced nitrogen. It is kept apart from the total, and the
        /// code does not enforce that it stays at or below N_total_produit.
        /// </summary>
        public decimal? N_produit_maitrisable { get; set; }

        public decimal? P_produit_maitrisable { get; set; }

        public decimal? K_produit_maitrisable { get; set; }

        /// <summary>
        /// Apports d'engrais importés [kg N] après bilan
        /// </summary>
        public decimal? N_importe { get; set; }

        /// <summary>
        /// Apports d'engrais importés [kg P2O5] après bilan
        /// </summary>
        public decimal? P_importe { get; set; }

        /// <summary>
        /// Apports d'engrais importés [kg K2O] après bilan
        /// </summary>
        public decimal? K_importe { get; set; }

        /// <summary>
        /// Exports d'engrais [kg N] de l'exploitation
        /// </summary>
        public decimal? N_exporte { get; set; }

        /// <summary>
        /// Exports d'engrais [kg P2O5] de l'`exploitation`
        /// </summary>
        public decimal? P_exporte { get; set; }

        /// <summary>
        /// Exports d'engrais [kg K2O] de l'`exploitation`
        /// </summary>
        public decimal? K_exporte { get; set; }

        /// <summary>
        /// Apports réalisés minéraux [kg N] émis ou vendus et sur site
        /// </summary>
        public decimal? N_min_apporte_reel { get; set; }

        /// <summary>
        /// Apports réalisés minéraux [kg P2O5] émis ou vendus et sur site
        /// </summary>
        public decimal? P_min_apporte_reel { get; set; }

        /// <summary>
        /// Apports réalisés minéraux [kg K2O] émis ou vendus et sur site
        /// </summary>
        public decimal? K_min_apporte_reel { get; set; }

        /// <summary>
        /// Apports préconisées minéraux [kg N] émis et vendus 
        /// </summary>
        public decimal? N_min_apporte_previsionnel { get; set; }

        /// <summary>
        /// Apports préconisées minéraux [kg P2O5] émis et vendus 
        /// </summary>
        public decimal? P_min_apporte_previsionnel { get; set; }

        /// <summary>
        /// Apports préconisées minéraux [kg K2O] émis et vendus
        /// </summary>
        public decimal? K_min_apporte_previsionnel { get; set; }
        /// <summary>
        /// Apports réalisés organiques [kg N] émis ou vendus et sur site
        /// </summary>
        public decimal? N_org_apporte_reel { get; set; }

        /// <summary>
        ///  Apports réalisés organiques [kg P2O5] émis ou vendus et sur site
        /// </summary>
        public decimal? P_org_apporte_reel { get; set; }

        /// <summary>
        ///  Apports réalisés organiques [kg K2O] émis ou vendus et sur site
        /// </summary>
        public decimal? K_org_apporte_reel { get; set; }

        /// <summary>
        ///  Apports préconisées organiques [kg N] émis et vendus
        /// </summary>
        public decimal? N_org_apporte_previsionnel { get; set; }

        /// <summary>
        ///  Apports préconisées organiques [kg P2O5] émis et vendus
        /// </summary>
        public decimal? P_org_apporte_previsionnel { get; set; }

        /// <summary>
        ///  Apports préconisées organiques [kg K2O] émis et vendus
        /// </summary>
        public decimal? K_org_apporte_previsionnel { get; set; }

      

        /// <summary>
        /// Nitrogen total that has been treated. PTotalTreated and KTotalTreated, its phosphorus
        /// and potassium counterparts, are declared further down in the Bret region, so look there
        /// as well when changing one nutrient.
        /// </summary>
        public decimal? NTotalTreated { get; set; }


        /// <summary>
        /// Realized contributions from other organic fertilizers, one value per nutrient. They are
        /// held apart from the N/P/K_org_apporte_reel fields.
        /// </summary>
        public decimal? NRealizedOtherOrgFerti { get; set; }
        public decimal? PRealizedOtherOrgFerti { get; set; }
        public decimal? KRealizedOtherOrgFerti { get; set; }

        /// <summary>
        /// Advised or planned contributions from other organic fertilizers, the planned counterpart
        /// of the Realized* fields above.
        /// </summary>
        public decimal? NAdviceOtherOrgFerti { get; set; }
        public decimal? PAdviceOtherOrgFerti { get; set; }
        public decimal? KAdviceOtherOrgFerti { get; set; }


        /// <summary>
        /// Free text that goes with the realized figures. It may be null, because nothing here sets
        /// a default.
        /// </summary>
        public string RealizedComment { get; set; }

        /// <summary>
        /// Free text that goes with the planned figures. It may be null, because nothing here sets
        /// a default.
        /// </summary>
        public string PlannedComment { get; set; }

        /// <summary>
        /// Shows whether inventory change was taken into account when computing these indicators.
        /// Readers need this to interpret the stock variation values.
        /// </summary>
        public bool IsCalculatedWithInventoryChange { get; set; }

        #region Indicateurs Bret
        /// <summary>
        /// Variant indicators under the name Bret, mirroring the base fields. Most Bret values also
        /// have a HorsElevage counterpart, which the comments describe as excluding livestock
        /// operations.
        /// </summary>
        public decimal? NTotalTreatedBret { get; set; }


        /// <summary>
        /// Apports d'engrais importés [kg N] après bilan
        /// </summary>
        public decimal? N_importeBret { get; set; }
        /// <summary>
        /// Same as N_importeBret but excluding livestock operations. The Bret and HorsElevage
        /// values are stored independently, and nothing here derives one from the other.
        /// </summary>
        public decimal? N_importeBretHorsElevage { get; set; }

        /// <summary>
        /// Apports d'engrais importés [kg P2O5] après bilan
        /// </summary>
        public decimal? P_importeBret { get; set; }
        public decimal? P_importeBretHorsElevage { get; set; }

        /// <summary>
        /// Apports d'engrais importés [kg K2O] après bilan
        /// </summary>
        public decimal? K_importeBret { get; set; }
        public decimal? K_importeBretHorsElevage { get; set; }

        /// <summary>
        /// Exports d'engrais [kg N] de l'exploitation
        /// </summary>
        public decimal? N_exporteBret { get; set; }
        public decimal? N_exporteBretHorsElevage { get; set; }

        /// <summary>
        /// Exports d'engrais [kg P2O5] de l'`exploitation`
        /// </summary>
        public decimal? P_exporteBret { get; set; }
        public decimal? P_exporteBretHorsElevage { get; set; }

        /// <summary>
        /// Exports d'engrais [kg K2O] de l'`exploitation`
        /// </summary>
        public decimal? K_exporteBret { get; set; }
        public decimal? K_exporteBretHorsElevage { get; set; }

        /// <summary>
        /// Variation in organic nitrogen stock, used when IsCalculatedWithInventoryChange applies.
        /// P and K have their own fields, POrgStockVar and KOrgStockVar.
        /// </summary>
        public decimal? NOrgStockVar { get; set; }
           

        /// <summary>
        /// Apports réalisés organiques [kg N] émis ou vendus et sur site
        /// </summary>
        public decimal? N_org_apporte_reelBret { get; set; }
        public decimal? N_org_apporte_reelBretHorsElevage { get; set; }

        /// <summary>
        ///  Apports préconisées organiques [kg N] émis et vendus
        /// </summary>
        public decimal? N_org_apporte_previsionnelBret { get; set; }
        public decimal? N_org_apporte_previsionnelBretHorsElevage { get; set; }

        /// <summary>
        /// Phosphorus counterpart of NTotalTreated, declared here rather than next to it.
        /// </summary>
        public decimal? PTotalTreated { get; set; }

        public decimal? KTotalTreated { get; set; }

        public decimal? PTotalTreatedBret { get; set; }

        public decimal? KTotalTreatedBret { get; set; }

        public decimal? POrgStockVar { get; set; }

        public decimal? KOrgStockVar { get; set; }

        /// <summary>
        ///  Apports réalisés organiques [kg P2O5] émis ou vendus et sur site
        /// </summary>
        public decimal? P_org_apporte_reelBret { get; set; }
        public decimal? P_org_apporte_reelBretHorsElevage { get; set; }

        /// <summary>
        ///  Apports préconisées organiques [kg P2O5] émis et vendus
        /// </summary>
        public decimal? P_org_apporte_previsionnelBret { get; set; }
        public decimal? P_org_apporte_previsionnelBretHorsElevage { get; set; }

        /// <summary>
        ///  Apports réalisés organiques [kg K2O] émis ou vendus et sur site
        /// </summary>
        public decimal? K_org_apporte_reelBret { get; set; }
        public decimal? K_org_apporte_reelBretHorsElevage { get; set; }

        /// <summary>
        ///  Apports préconisées organiques [kg K2O] émis et vendus
        /// </summary>
        public decimal? K_org_apporte_previsionnelBret { get; set; }
        public decimal? K_org_apporte_previsionnelBretHorsElevage { get; set; }

        /// <summary>
        /// Apports d'engrais importés [kg N] après bilan HORS elevages
        /// </summary>
        public decimal? N_importeHorsElevage { get; set; }

        /// <summary>
        /// Apports d'engrais importés [kg P2O5] après bilan HORS elevages
        /// </summary>
        public decimal? P_importeHorsElevage { get; set; }


        /// <summary>
        /// Apports d'engrais importés [kg K2O] après bilan HORS elevages
        /// </summary>
        public decimal? K_importeHorsElevage { get; set; }
        

        /// <summary>
        /// Exports d'engrais [kg N] de l'exploitation HORS elevages
        /// </summary>
        public decimal? N_exporteHorsElevage { get; set; }

        /// <summary>
        /// Exports d'engrais [kg P2O5] de l'`exploitation` HORS elevages
        /// </summary>
        public decimal? P_exporteHorsElevage { get; set; }

        /// <summary>
        /// Exports d'engrais [kg K2O] de l'`exploitation` HORS elevages
        /// </summary>
        public decimal? K_exporteHorsElevage { get; set; }

        #endregion
    }
}
