namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Kinds of equipment (PV_System.EquipmentKind), and the groups of kinds the filters take. A kind's category
    /// (<see cref="EquipmentCategory"/>) is named on it: the tractor; the towed implements; the sprayers and the implement,
    /// whose self-propelled flag the equipment rule reads (one not self-propelled is treated as tractor-pulled).</summary>
    public enum EquipmentKindKinds
    {
        None,
        All,
        [MasterEnumValue(EquipmentCategory.Tractor)]
        Tractor,
        Vehicle,
        Traction,
        Transport,
        Handling,
        Harvest,
        Irrigation,
        Maintenance,
        Cultivation,
        Sowing,
        Spraying,
        Spreading,
        PhysicalResource,
        Other,
        [MasterEnumValue(EquipmentCategory.TractorPulledEquipment)]
        TractorDragsAndTowedImplements,
        [MasterEnumValue(EquipmentCategory.TractorPulledEquipment)]
        YardAndGardenMachinery,
        [MasterEnumValue(EquipmentCategory.SelfPropelled)]
        RigidBoomSprayerTractor,
        [MasterEnumValue(EquipmentCategory.SelfPropelled)]
        AATrailedSprayer,
        [MasterEnumValue(EquipmentCategory.SelfPropelled)]
        AABlastGun,
        [MasterEnumValue(EquipmentCategory.SelfPropelled)]
        AAAirBlast,
        [MasterEnumValue(EquipmentCategory.SelfPropelled)]
        AAImplement,
        SEMOIR_ENGRAIS_CEREAL_CONCASS,
        SEMOIR_ENGRAIS_MAIS_BETTERAVE_TOURNES_SOY,
        DISTRIBUTEUR_D_ENGRAIS,
        SEMOIR_DIRECT,
        PULVE_HERBIG_TRACTE_FIXE,
        PULVE_EPANDEUR_TRACTE,
        ENDIVEUSE,
        BALANCE,
        ENFOUISSEUR,
        TARIERE,
        PIQUEUSES,
        PULVE_N_K_LIQUIDE,
        PULVE_HERBICIDE
    }
}
