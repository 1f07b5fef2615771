/*
 * Builds a fixed tree of economic item kinds, in which calculated kinds group the detailed main
 * kinds beneath them, and gives each node a Guid derived from its enum value. The constructor
 * registers every node in parent-before-child order through Add. Add looks the parent up in the
 * enum index and stores the new item in both the enum index and the Guid index. BuildChildren then
 * walks all items once to fill each parent's Children. EconomicItemId caches the Guid for each
 * enum value, and the two Get overloads resolve an item by kind or by Guid.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Engine.Economic.Margin
{
    /// <summary>
    ///
    ///     MainEconomicItem
    ///     |_ MachineAndLabour
    ///     |  |_ CAvailable
    ///     |  |_ MachineHours
    ///     |  |_ WorkHours
    ///     |  |_ FamilyHours
    ///     |_ Margin
    ///        |_ TotalProceed
    ///        |  |_ TotalProceedWithoutSubsidies
    ///        |  |_ Subsidies
    ///        |_ TotalCost
    ///           |_ TotalCostWithoutLabour
    ///           |  |_ MachinesCost
    ///           |  |_ InputsUsedCost
    ///           |  |_ CostAssessment
    ///           |  |_ TotalService
    ///           |_ LabourCost
    ///
    ///     SurfaceRB
    ///
    /// </summary>
    public class EconomicItemHierarchy
    {
        /// <summary>
        /// Keyed by boxed enum values; Enum equality compares both type and value, so a
        /// CalculatedEconomicKind and a MainEconomicItemKind with the same number stay separate
        /// keys.
        /// </summary>
        private readonly Dictionary<Enum, EconomicItem> _economicItemsByEnum;

        /// <summary>
        /// Reverse index filled alongside the enum index in Add, so a Guid resolves to the same
        /// EconomicItem instance as its kind does.
        /// </summary>
        private readonly Dictionary<Guid, EconomicItem> _economicItemsById;

        /// <summary>
        /// Cache of parsed Guids per kind, filled lazily by EconomicItemId.
        /// </summary>
        private readonly Dictionary<Enum, Guid> _economicItemId;

        /// <summary>
        /// Order matters: each Add looks its parent up in the enum index, so a parent must be added
        /// before any of its children, or the lookup throws KeyNotFoundException; adding the same
        /// kind twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public EconomicItemHierarchy()
        {
            _economicItemsByEnum = new Dictionary<Enum, EconomicItem>();
            _economicItemId = new Dictionary<Enum, Guid>();
            _economicItemsById = new Dictionary<Guid, EconomicItem>();
       
            // NotComputedItem marks a root with no parent; MainEconomicItem and SurfaceRB are the
            // two roots.
            Add(CalculatedEconomicKind.MainEconomicItem, CalculatedEconomicKind.NotComputedItem);
            // MachineAndLabour, like TotalCost below, passes false for addToParent, while every
            // other item goes through the two-argument overload, which passes true.
            Add(CalculatedEconomicKind.MachineAndLabour, CalculatedEconomicKind.MainEconomicItem, false);
            Add(CalculatedEconomicKind.CAvailable, CalculatedEconomicKind.MachineAndLabour);
            Add(CalculatedEconomicKind.MachineHours, CalculatedEconomicKind.MachineAndLabour);
            Add(CalculatedEconomicKind.WorkHours, CalculatedEconomicKind.MachineAndLabour);
            Add(CalculatedEconomicKind.FamilyHours, CalculatedEconomicKind.MachineAndLabour);
            Add(CalculatedEconomicKind.SurfaceRB, CalculatedEconomicKind.NotComputedItem);
            Add(CalculatedEconomicKind.Margin, CalculatedEconomicKind.MainEconomicItem);
            Add(CalculatedEconomicKind.TotalProceed, CalculatedEconomicKind.Margin);
            Add(CalculatedEconomicKind.TotalProceedWithoutSubsidies, CalculatedEconomicKind.TotalProceed);
            Add(CalculatedEconomicKind.Subsidies, CalculatedEconomicKind.TotalProceed);
            Add(CalculatedEconomicKind.TotalCost, CalculatedEconomicKind.Margin, false);
            Add(CalculatedEconomicKind.TotalCostWithoutLabour, CalculatedEconomicKind.TotalCost);
            Add(CalculatedEconomicKind.MachinesCost, CalculatedEconomicKind.TotalCostWithoutLabour);
            Add(CalculatedEconomicKind.InputsUsedCost, CalculatedEconomicKind.TotalCostWithoutLabour);
            Add(CalculatedEconomicKind.CostAssessment, CalculatedEconomicKind.TotalCostWithoutLabour);
            Add(CalculatedEconomicKind.TotalService, CalculatedEconomicKind.TotalCostWithoutLabour);
            Add(CalculatedEconomicKind.LabourCost, CalculatedEconomicKind.TotalCost);
            // From here the leaves are MainEconomicItemKind values, each hung under a calculated
            // group; for example GrossHarvest sits under TotalProceedWithoutSubsidies, then
            // TotalProceed, Margin and MainEconomicItem.
            Add(MainEconomicItemKind.GrossHarvest, CalculatedEconomicKind.TotalProceedWithoutSubsidies);
            Add(MainEconomicItemKind.ByProducts, CalculatedEconomicKind.TotalProceedWithoutSubsidies);
            Add(MainEconomicItemKind.BasicPremium, CalculatedEconomicKind.Subsidies);
            Add(MainEconomicItemKind.GreeningPayment, CalculatedEconomicKind.Subsidies);
            Add(MainEconomicItemKind.PremiumProteinPulses, CalculatedEconomicKind.Subsidies);
            Add(MainEconomicItemKind.PremiumDurum, CalculatedEconomicKind.Subsidies);
            Add(MainEconomicItemKind.Seeds, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.Fertilizers, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.WorksCharge, CalculatedEconomicKind.MachinesCost);
            Add(MainEconomicItemKind.RunningCost, CalculatedEconomicKind.MachinesCost);
            Add(MainEconomicItemKind.AmortizationVariable, CalculatedEconomicKind.MachinesCost);
            Add(MainEconomicItemKind.PurchasedByServices, CalculatedEconomicKind.TotalService);
            Add(MainEconomicItemKind.VariableSpareParts, CalculatedEconomicKind.MachinesCost);
            Add(MainEconomicItemKind.CropProtection, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.SaleOfServices, CalculatedEconomicKind.TotalService);
            Add(MainEconomicItemKind.MachineryCharge, CalculatedEconomicKind.MachinesCost);
            Add(MainEconomicItemKind.PurchasedBilledServices, CalculatedEconomicKind.TotalService);
            Add(MainEconomicItemKind.TransportCost, CalculatedEconomicKind.MachinesCost);
            Add(MainEconomicItemKind.FuelCost, CalculatedEconomicKind.MachinesCost);
            Add(MainEconomicItemKind.ElectricityCost, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.HeatingCost, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.WaterCost, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.DryingCost, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.StorageCost, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.PackagingCost, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.Interests, CalculatedEconomicKind.CostAssessment);
            Add(MainEconomicItemKind.HarvestingGroundworksCost, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.FarmInsuranceCost, CalculatedEconomicKind.CostAssessment);
            Add(MainEconomicItemKind.OtherInputs, CalculatedEconomicKind.InputsUsedCost);
            Add(MainEconomicItemKind.UseOfEquipment, CalculatedEconomicKind.MachinesCost);
            
            Add(MainEconomicItemKind.FamilyWork, CalculatedEconomicKind.LabourCost);
            Add(MainEconomicItemKind.EmployeeSalaries, CalculatedEconomicKind.LabourCost);
            Add(MainEconomicItemKind.WorkSubcontracting, CalculatedEconomicKind.LabourCost);
            Add(MainEconomicItemKind.Redundancies, CalculatedEconomicKind.LabourCost);
            Add(MainEconomicItemKind.SocialCharges, CalculatedEconomicKind.LabourCost);
            
            Add(MainEconomicItemKind.HarvestedHours, CalculatedEconomicKind.MachineHours);
            
            Add(MainEconomicItemKind.FarmEquipmentDetails, CalculatedEconomicKind.CAvailable);
            Add(MainEconomicItemKind.FarmExpenseDetails, CalculatedEconomicKind.CAvailable);
            Add(MainEconomicItemKind.SupportEquipmentDetails, CalculatedEconomicKind.CAvailable);
            Add(MainEconomicItemKind.SupportExpenseDetails, CalculatedEconomicKind.CAvailable);
            
            Add(MainEconomicItemKind.SoilPreparationHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.SowingHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.FertilizationHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.TreatmentHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.IrrigationHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.HarvestingHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.TransportHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.MaintenanceHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.PruningHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.MowingHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.BalingHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.StorageHours, CalculatedEconomicKind.WorkHours);
            
            Add(MainEconomicItemKind.ManagerHours, CalculatedEconomicKind.FamilyHours);
            Add(MainEconomicItemKind.SpouseHours, CalculatedEconomicKind.FamilyHours);
            Add(MainEconomicItemKind.AssociateHours, CalculatedEconomicKind.FamilyHours);
            Add(MainEconomicItemKind.FamilyHelpHours, CalculatedEconomicKind.FamilyHours);
            
            Add(MainEconomicItemKind.OtherWorkHours, CalculatedEconomicKind.WorkHours);
            Add(MainEconomicItemKind.AdministrativeHours, CalculatedEconomicKind.WorkHours);
            
            // Runs only after every item exists, so each parent receives all of its children in
            // one pass.
            BuildChildren();
        }

        /// <summary>
        /// Shortcut that passes true for addToParent.
        /// </summary>
        private void Add(Enum economicItemKind, Enum parentEconomicItemKind)
        {
            Add(economicItemKind, parentEconomicItemKind, true);
        }
        
        /// <summary>
        /// The parent kind is unboxed as CalculatedEconomicKind, so it must be of that enum type or
        /// the cast throws InvalidCastException; the child kind may be of either enum.
        /// </summary>
        private void Add(Enum economicItemKind, Enum parentEconomicItemKind, bool addToParent)
        {
            EconomicItem parentEconomicItem = null;
            if ((CalculatedEconomicKind)parentEconomicItemKind != CalculatedEconomicKind.NotComputedItem)
                parentEconomicItem = _economicItemsByEnum[parentEconomicItemKind];
            // The Guid comes from EconomicItemId, so it is parsed and cached here during
            // construction; two kinds yielding the same Guid would make the Guid index Add throw
            // ArgumentException.
            EconomicItem item = new EconomicItem(economicItemKind, parentEconomicItem, EconomicItemId(economicItemKind), addToParent);
            // Both indexes are written for each item, so they always hold the same set of items.
            _economicItemsByEnum.Add(economicItemKind, item);
            _economicItemsById.Add(item.Id, item);
        }

        private void BuildChildren()
        {
            foreach (EconomicItem item in _economicItemsByEnum.Values)
            {
                // Parent is null only for the two roots, which the null-conditional call skips.
                item.Parent?.Children.Add(item);
            }
        }

        /// <summary>
        /// Works for any kind whose enum helper yields Guid text, including kinds that were never
        /// added. CalculatedEconomicKind values are read through EnumHelper.GetDataValue and all
        /// other enums through EnumHelperPV.StringValueOf. Guid.Parse throws FormatException if the
        /// text is not a Guid, and nothing is cached in that case.
        /// </summary>
        public Guid EconomicItemId(Enum economicItemKind)
        {
            if (!_economicItemId.ContainsKey(economicItemKind))
            {
                if (economicItemKind is CalculatedEconomicKind)
                    _economicItemId[economicItemKind] = Guid.Parse(EnumHelper.GetDataValue((CalculatedEconomicKind)economicItemKind));
                else
                    _economicItemId[economicItemKind] = Guid.Parse(EnumHelperPV.StringValueOf(economicItemKind));
            }
            return _economicItemId[economicItemKind];
        }

        /// <summary>
        /// Throws KeyNotFoundException for a kind not registered in the constructor, such as
        /// NotComputedItem.
        /// </summary>
        public EconomicItem Get(Enum economicItemKind)
        {
            return _economicItemsByEnum[economicItemKind];
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown Guid.
        /// </summary>
        public EconomicItem Get(Guid economicItemId)
        {
            return _economicItemsById[economicItemId];
        }
    }
}
