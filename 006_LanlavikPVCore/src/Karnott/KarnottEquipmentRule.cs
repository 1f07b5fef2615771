/*
 * Converts an Equipment into a KarnottEquipment by copying its id, name and guidance width, then
 * deriving Family and Kind from the equipment's kind id. Family is the name of the
 * EquipmentKindKinds member, and Kind is one of three KarnottEquipmentKind names chosen by the
 * switch.
 */
namespace Lanlavik.PV.Core.Karnott
{
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Karnott;
    using System;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common;

    public static class KarnottEquipmentRule
    {

        /// <summary>
        /// The caller must pass a non-null equipment whose EquipmentGuidance is also non-null,
        /// because Width is read through it while the object is being built.
        /// </summary>
        public static KarnottEquipment Convert(Equipment equipment)
        {
            KarnottEquipment karnottEquipment = new KarnottEquipment()
            {
                EquipmentId = equipment.Id,
                Name = equipment.Name,
                Width = equipment.EquipmentGuidance.Width
            };
            // The integer id is cast straight to the enum with no range check. If no member has
            // that value, ToString yields the digits, and the switch falls to its default branch.
            EquipmentKindKinds equipmentKindKind = (EquipmentKindKinds)equipment.EquipmentKindId;
            karnottEquipment.Family = equipmentKindKind.ToString();
            switch (equipmentKindKind)
            {
                case EquipmentKindKinds.SEMOIR_ENGRAIS_CEREAL_CONCASS:
                case EquipmentKindKinds.SEMOIR_ENGRAIS_MAIS_BETTERAVE_TOURNES_SOY:
                case EquipmentKindKinds.DISTRIBUTEUR_D_ENGRAIS:
                case EquipmentKindKinds.SEMOIR_DIRECT:
                    karnottEquipment.Kind = KarnottEquipmentKind.Semoirs.ToString();
                    break;
                case EquipmentKindKinds.PULVE_HERBIG_TRACTE_FIXE:
                case EquipmentKindKinds.PULVE_EPANDEUR_TRACTE:
                case EquipmentKindKinds.ENDIVEUSE:
                case EquipmentKindKinds.BALANCE:
                case EquipmentKindKinds.ENFOUISSEUR:
                case EquipmentKindKinds.TARIERE:
                case EquipmentKindKinds.PIQUEUSES:
                    karnottEquipment.Kind = KarnottEquipmentKind.ApplicateursAero.ToString();
                    break;
                case EquipmentKindKinds.PULVE_N_K_LIQUIDE:
                case EquipmentKindKinds.PULVE_HERBICIDE:
                    karnottEquipment.Kind = KarnottEquipmentKind.Pulverisateurs.ToString();
                    break;
                // Any kind not listed above, including an id with no matching member, ends up as
                // Semoirs, the same Kind as the first group.
                default:
                    karnottEquipment.Kind = KarnottEquipmentKind.Semoirs.ToString();
                    break;
            }
	        return karnottEquipment; 
             
        }
    }
}
