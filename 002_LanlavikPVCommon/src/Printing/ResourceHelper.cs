using Lanlavik.Data;
using System;
using Lanlavik.PV.Common.Printing.WorkPlan;
using Lanlavik.PV.Common.Economic.Supply;
using System.Text;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// Classe de requêtage des chaines de libellés utilisées dans les documents graphiques
    /// </summary>
    public static class ResourceHelper
    {       
        /// <summary>
        /// Retourne la chaîne de caractère de la liste des équipements de protection individuelle choisis et bien formatée pour l'affichage
        /// </summary>
        /// <param name="parameter">Les équipements de protection choisis</param>
        /// <returns>La chaîne de caractère d'enumération des équipements de protection choisis</returns>
        public static string GetPersonalProtectiveEquipmentInfo(PersonalProtectiveEquipmentParameter parameter)
        {
            // A null parameter gives an empty label instead of an exception.
            if (parameter == null)
            {
                return string.Empty;
            }
            
            // Items are appended in a fixed order; each one except Boots is followed by the
            // separator and a space.
            StringBuilder str = new StringBuilder();

            //Ajout des Equipements de protection personnel choisis dans la chaîne, séparés par des virgules
            if (parameter.Goggles)
            {
                str.Append(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.Goggles")
                    + ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " ");
            }
            if (parameter.RespiratorMask)
            {
                str.Append(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.RespiratorMask")
                    + ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " ");
            }
            if (parameter.Coverall)
            {
                str.Append(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.Coverall")
                    + ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " ");
            }
            if (parameter.Gloves)
            {
                str.Append(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.Gloves")
                    + ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " ");
            }
            if (parameter.Apron)
            {
                str.Append(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.Apron")
                    + ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " ");
            }
            if (parameter.Hood)
            {
                str.Append(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.Hood")
                    + ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " ");
            }
            if (parameter.Boots)
            {
                // Boots is last and adds no separator, so the trimming below is needed only when
                // Boots is not selected.
                str.Append(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.Boots"));
            }
            // With Goggles and Gloves selected, the text is "Goggles, Gloves, " before trimming
            // and "Goggles, Gloves" after, assuming the separator is a comma; with nothing
            // selected it stays empty.
            string result = str.ToString();
            //Condition au cas où un EPI a été choisi à la fin de la chaîne : supprimer l'espace et la virgule rajoutés à la fin
            if (result.EndsWith(ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " "))
            {
                // Only one trailing separator and space is removed, and its length comes from the
                // same resource used when appending.
                result = result.Substring(0, result.Length - (ApplicationResources.Instance.GetString("Core.Printing.WorkPlan.WorkPlanPrintingForm.CommaSeparator") + " ").Length);
            }

            return result;            
        }

        /// <summary>
        /// Retourne le libelle du type de Generation de reference
        /// </summary>
        /// <param name="itemKind">Le type de Generation de reference</param>
        /// <returns>Libelle du type de Generation de reference</returns>
        public static string GetItemKindLabel(ItemKind itemKind)
        {
            switch (itemKind)
            {
                case ItemKind.PurchaseReceiptItem:
                    return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.PurchaseKind");
                case ItemKind.Action:
                    return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.ActionKind");
                case ItemKind.Inventory:
                    return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.InventoryKind");
                case ItemKind.Recovery:
                    return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.RecoveryKind");
                case ItemKind.Maintenance:
                    return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.MaintenanceKind");
                // Withdrawal and entry transfers share one label, so they cannot be told apart
                // from the label alone.
                case ItemKind.WithdrawalTransfer:
                case ItemKind.EntryTransfer:
                    return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.TransferKind");
                case ItemKind.Picking:
                    return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.PickingKind");
                // Kinds without a label show as an empty string rather than throwing.
                default:
                    return string.Empty;
            }
        }
    }
}
