/*
 * Holds the business rules for equipment records: filling a new record and its guidance settings
 * with defaults, checking required fields, listing which descriptors (EquipmentKindInfo values)
 * apply to a kind, and deriving flags and rights from the kind. A kind is resolved to an
 * EquipmentCategory through EnumHelperPV, and that category picks both the guidance defaults and
 * most of the descriptor list. GetEquipmentKindInfos is the shared table:
 * IsEquipmentKindHasACapacity queries it, and CheckEquipmentKindChanging compares the old and new
 * kind's lists and reads the values that would be dropped through reflection. The class keeps no
 * fields, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Task;
using System.Globalization;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Equipment
{
	/// <summary>The rule Equipment class</summary>
	public class EquipmentRule
	{
		/// <summary>Initializes the default values.</summary>
		/// <param name="newEquipment">The equipment.</param>
		/// <param name="farmGroupId">The farm group id.</param>
		/// <param name="companyId">The company id.</param>
		/// <param name="imageId">The image id.</param>
		/// <returns>The business result.</returns>
		public BusinessResult InitializeDefaultValues(Common.Equipment.Equipment newEquipment, Guid farmGroupId, Guid companyId, Guid imageId, EquipmentKindKinds equipmentKind, string countryCode)
		{
			// No violation is ever added in this method, so the result goes back exactly as
			// created; a null equipment is simply left alone and still yields that empty result.
			BusinessResult businessResult = new BusinessResult();

			if (newEquipment != null)
			{
				// Id and SupportId each get a fresh Guid, so calling this twice on the same object
				// replaces both keys.
				newEquipment.Id = Guid.NewGuid();
                // The name starts empty, so CheckRequiredFields reports it as missing until the
                // caller sets one.
                newEquipment.Name = string.Empty;
				// The kind's string value from EnumHelperPV is parsed with the invariant culture
				// into the numeric kind id; CalcManualApplicationRightType compares kind ids
				// through the same kind of conversion.
				newEquipment.EquipmentKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(equipmentKind), CultureInfo.InvariantCulture);
				newEquipment.ImageId = imageId;
				
				newEquipment.Comment = string.Empty;
				newEquipment.IsVisible = 1;
				newEquipment.SupportId = Guid.NewGuid();
				// This is set before the category check below, which therefore always reads zero
				// here.
				newEquipment.IsSelfPropelled = 0;
				EquipmentCategory equipmentCategory = EnumHelperPV.MasterEnumValueOf<EquipmentCategory, EquipmentKindKinds>(equipmentKind);
				// Because IsSelfPropelled was just zeroed, every kind whose category is
				// SelfPropelled gets the TractorPulledEquipment guidance defaults; such a kind
				// starts with front-wheel steering and zero axle distances, not front-and-rear
				// steering and 1.
				if (equipmentCategory == EquipmentCategory.SelfPropelled && newEquipment.IsSelfPropelled == 0) {
					equipmentCategory = EquipmentCategory.TractorPulledEquipment;
				}
				// The guidance uses the equipment's Id as its key, so Id must be assigned before
				// this call.
				newEquipment.EquipmentGuidance = InitializeEquipmentGuidance(newEquipment.Id, equipmentCategory);
				// A non-empty farm group wins and the company is then left untouched; when both
				// are empty neither owner field is set, which CheckRequiredFields later reports in
				// Siex or Pulv mode.
				if (farmGroupId != Guid.Empty)
				{
					newEquipment.FarmGroupId = farmGroupId;
				}
				else if (companyId != Guid.Empty)
				{
					newEquipment.CompanyId = companyId;
				}

				// Any code other than "ES", null included, clears both flags and returns early;
				// only "ES" gets explicit false values instead of null.
				if (countryCode != "ES")
				{
					newEquipment.Property = null;
					newEquipment.ManualApplication = null;
					return businessResult;
				}

				newEquipment.ManualApplication = false;	
				newEquipment.Property = false;
			}

			return businessResult;
		}

		/// <summary>Initializes the default values.</summary>
		/// <param name="newEquipment">The equipment.</param>
		/// <param name="farmGroupId">The farm group id.</param>
		/// <param name="companyId">The company id.</param>
		/// <param name="imageId">The image id.</param>
		/// <returns>The business result.</returns>
		public BusinessResult InitializeDefaultValues(Common.Equipment.Equipment newEquipment, Guid farmGroupId, Guid companyId, Guid imageId, string countryCode)
		{
			// Same as the full overload with Tractor passed as the kind, so the category used for
			// the guidance defaults is whatever EnumHelperPV maps Tractor to.
			return InitializeDefaultValues(newEquipment, farmGroupId, companyId, imageId, EquipmentKindKinds.Tractor, countryCode);
		}

		/// <summary>Initalize a new equipment guidance</summary>
		/// <param name="equipmentId">The equipment's id which is the equipment guidance's primary key</param>
		/// <returns>The new equipment guidance</returns>
		public EquipmentGuidance InitializeEquipmentGuidance(Guid equipmentId, EquipmentCategory equipmentCategory) 
		{
			// A new object is built on each call; every value below is a fixed default, and only
			// the steering and axle fields at the end depend on the category.
			EquipmentGuidance initializedEquipmentGuidance = new EquipmentGuidance();
			initializedEquipmentGuidance.EquipmentId = equipmentId;
			initializedEquipmentGuidance.AGAcqui = 10;
			initializedEquipmentGuidance.AGAgrAR = 10;
			initializedEquipmentGuidance.AGAgrAV = 10;
			initializedEquipmentGuidance.AttachPoint = 0;
			// Attach type, offset side, antenna position and equipment position start at the same
			// enum members for every category.
			initializedEquipmentGuidance.AttachType = AttachType.Attelage2Points;
			initializedEquipmentGuidance.DistanceAntennaCenter = 0;
			initializedEquipmentGuidance.DistanceEquipmentRearAxle = 0;
			initializedEquipmentGuidance.DistanceRearAxleFrontCoupling = 0;
			initializedEquipmentGuidance.DistanceRearAxleRearCoupling = 0;
			initializedEquipmentGuidance.DistAttachToAxle = 0;
			initializedEquipmentGuidance.DistAxleToWork = 0;
			initializedEquipmentGuidance.HeightAntenna = 0;
			initializedEquipmentGuidance.HelpSection = 0;
			initializedEquipmentGuidance.IsMotorized = 0;
			initializedEquipmentGuidance.NozzClose = 1000;
			initializedEquipmentGuidance.NozzCover = 100;
			// Nozzle slots 1 to 16 get indexes 0 to 15, so NozzNumN starts as N minus 1.
			initializedEquipmentGuidance.NozzNum1 = 0;
			initializedEquipmentGuidance.NozzNum2 = 1;
			initializedEquipmentGuidance.NozzNum3 = 2;
			initializedEquipmentGuidance.NozzNum4 = 3;
			initializedEquipmentGuidance.NozzNum5 = 4;
			initializedEquipmentGuidance.NozzNum6 = 5;
			initializedEquipmentGuidance.NozzNum7 = 6;
			initializedEquipmentGuidance.NozzNum8 = 7;
			initializedEquipmentGuidance.NozzNum9 = 8;
			initializedEquipmentGuidance.NozzNum10 = 9;
			initializedEquipmentGuidance.NozzNum11 = 10;
			initializedEquipmentGuidance.NozzNum12 = 11;
			initializedEquipmentGuidance.NozzNum13 = 12;
			initializedEquipmentGuidance.NozzNum14 = 13;
			initializedEquipmentGuidance.NozzNum15 = 14;
			initializedEquipmentGuidance.NozzNum16 = 15;
			initializedEquipmentGuidance.NozzOpen = 1000;
			initializedEquipmentGuidance.OffsetSide = OffsetSide.Left;
			initializedEquipmentGuidance.OffsetValue = 0;
			initializedEquipmentGuidance.OpenCloseTime = 300;
			initializedEquipmentGuidance.PositionAntenna = PositionAntenna.Center;
			initializedEquipmentGuidance.PositionEquipment = PositionEquipment.BehindVehicle;
			initializedEquipmentGuidance.Section1 = 0;
			initializedEquipmentGuidance.Section2 = 0;
			initializedEquipmentGuidance.Section3 = 0;
			initializedEquipmentGuidance.Section4 = 0;
			initializedEquipmentGuidance.Section5 = 0;
			initializedEquipmentGuidance.Section6 = 0;
			initializedEquipmentGuidance.Section7 = 0;
			initializedEquipmentGuidance.Section8 = 0;
			// The starting layout is a single section of width 1, with all eight section values at
			// zero.
			initializedEquipmentGuidance.SectionCount = 1;
			// Sequencing starts in Independent mode with both counts at 1 and the offset and
			// widths at 0.
			initializedEquipmentGuidance.SequencingMode = SequencingMode.Independent;
			initializedEquipmentGuidance.SequencingOffset = 0;
			initializedEquipmentGuidance.SequencingOneCount = 1;
			initializedEquipmentGuidance.SequencingToolTwoWidth = 0;
			initializedEquipmentGuidance.SequencingTwoCount = 1;
			initializedEquipmentGuidance.StateAtStop = 0;
			initializedEquipmentGuidance.StateManual = 0;
			initializedEquipmentGuidance.Width = 1;
			initializedEquipmentGuidance.WidthCover = 0;
			initializedEquipmentGuidance.SequencingMarkeringWidth = 0;

			// Tractor and TractorPulledEquipment get identical values; SelfPropelled gets
			// front-and-rear steering with both axle distances set to 1. Any other category, such
			// as None, leaves these three properties at whatever the EquipmentGuidance constructor
			// gives.
			if (equipmentCategory == EquipmentCategory.Tractor)
			{
				initializedEquipmentGuidance.DirectionalWheels = DirectionalWheels.FrontWheels;
				initializedEquipmentGuidance.DistanceAntennaRearAxle = 0;
				initializedEquipmentGuidance.DistanceBetweenAxle = 0;
			}
			if (equipmentCategory == EquipmentCategory.SelfPropelled)
			{
				initializedEquipmentGuidance.DirectionalWheels = DirectionalWheels.FrontAndRearWheels;
				initializedEquipmentGuidance.DistanceAntennaRearAxle = 1;
				initializedEquipmentGuidance.DistanceBetweenAxle = 1;
			}
			if (equipmentCategory == EquipmentCategory.TractorPulledEquipment) 
			{
				initializedEquipmentGuidance.DirectionalWheels = DirectionalWheels.FrontWheels;
				initializedEquipmentGuidance.DistanceAntennaRearAxle = 0;
				initializedEquipmentGuidance.DistanceBetweenAxle = 0;
			}
			return initializedEquipmentGuidance;
		}

		/// <summary>Check required fields</summary>
		/// <param name="equipment">The equipment</param>
		/// <param name="mode">The mode</param>
		/// <param name="farmGroupResourceKind">The farm group resource kind</param>
		/// <returns>BusinessResult</returns>
		public BusinessResult CheckRequiredFields(Common.Equipment.Equipment equipment, EquipmentMode mode, FarmGroupResourceKind farmGroupResourceKind)
		{
			// The equipment goes through the helper's null check before any of its properties are
			// read below.
			ParameterHelper.CheckNullParameter(equipment, "equipment");

			BusinessResult businessResult = new BusinessResult();

			// Check CompanyId
			if (mode == EquipmentMode.Siex)
			{
				// Siex mode requires a company and Pulv mode a farm group; any other mode checks
				// no owner at all.
				if (equipment.CompanyId.IsNullOrEmpty())
				{
					businessResult.EntitiesRef[equipment].PropertiesRef["CompanyId"].Violations.Add(
						BusinessErrorKinds.FieldRef.Required,
						BusinessViolationLevel.Error,
						"Core.Equipment.Message.EquipmentCompanyRequired");
				}
			}
			else if (mode == EquipmentMode.Pulv)
			{
				if (equipment.FarmGroupId.IsNullOrEmpty())
				{
					// The message depends on the resource kind; for a kind other than Group or
					// Collaborator a missing farm group adds no violation.
					switch (farmGroupResourceKind)
					{
						case FarmGroupResourceKind.Group:
							businessResult.EntitiesRef[equipment].PropertiesRef["FarmGroupId"].Violations.Add(
							BusinessErrorKinds.FieldRef.Required,
							BusinessViolationLevel.Error,
							"Core.Equipment.Message.EquipmentFarmRequired");
							break;
						case FarmGroupResourceKind.Collaborator:
							businessResult.EntitiesRef[equipment].PropertiesRef["FarmGroupId"].Violations.Add(
							BusinessErrorKinds.FieldRef.Required,
							BusinessViolationLevel.Error,
							"Core.Equipment.Message.EquipmentFarmGroupRequired");
							break;
					}
				}
			}

			// Check Name
			if (string.IsNullOrEmpty(equipment.Name) || string.IsNullOrEmpty(equipment.Name.Trim()))
			{
				// Whitespace-only names count as missing, since "  " trims to empty; the null test
				// runs first, so Trim is never called on null.
				businessResult.EntitiesRef[equipment].PropertiesRef["Name"].Violations.Add(
					BusinessErrorKinds.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Equipment.Message.EquipmentNameRequired");
			}

			// Check MaximumCapacity Unit
			if (equipment.Capacity > 0	&& equipment.CapacityUnitId.IsNullOrEmpty())
			{
				// A capacity of 0 or less needs no unit; a capacity of 500 with an empty
				// CapacityUnitId adds this violation.
				businessResult.EntitiesRef[equipment].PropertiesRef["CapacityUnitId"].Violations.Add(
					BusinessErrorKinds.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Equipment.Message.EquipmentCapacityUnitRequired");
			}

			// The checks do not stop at the first failure, so one result can carry violations for
			// several properties at once.
			return businessResult;
		}

		/// <summary>Method that give all ewuipmentKindInfos that are owned by an EquipmentKinKind</summary>
		/// <param name="equipmentKindKind">EquipmentKindKind</param>
		/// <returns>List of EquipmentKindInfo</returns>
		public List<EquipmentKindInfo> GetEquipmentKindInfos(EquipmentKindKinds equipmentKindKind)
		{
			// The list is built in two passes: first extras tied to specific kinds, then the broad
			// list for the kind's category. AAImplement, for example, gives IsSelfPropelled,
			// ManualApplication, Type and Capacity followed by its category's entries. A new list
			// is returned on each call.
			List<EquipmentKindInfo> equipmentKindInfos = new List<EquipmentKindInfo>();

            EquipmentCategory newCategory = EquipmentCategory.None;
			switch (equipmentKindKind)
			{
				// Kinds not named in this switch add nothing in this pass.
				case EquipmentKindKinds.TractorDragsAndTowedImplements:
				case EquipmentKindKinds.YardAndGardenMachinery:
					equipmentKindInfos.Add(EquipmentKindInfo.Type);
					equipmentKindInfos.Add(EquipmentKindInfo.Capacity);
					break;
				case EquipmentKindKinds.RigidBoomSprayerTractor:
				case EquipmentKindKinds.AATrailedSprayer:
				case EquipmentKindKinds.AABlastGun:
				case EquipmentKindKinds.AAAirBlast:
					equipmentKindInfos.Add(EquipmentKindInfo.IsSelfPropelled);
					equipmentKindInfos.Add(EquipmentKindInfo.Type);
					break;
				case EquipmentKindKinds.AAImplement:
					equipmentKindInfos.Add(EquipmentKindInfo.IsSelfPropelled);
					equipmentKindInfos.Add(EquipmentKindInfo.ManualApplication);
					equipmentKindInfos.Add(EquipmentKindInfo.Type);
					equipmentKindInfos.Add(EquipmentKindInfo.Capacity);
					break;
			}

			// None skips the mapping, so its category stays None, neither switch matches, and the
			// result is empty.
			if (equipmentKindKind != EquipmentKindKinds.None)
			{
				newCategory = EnumHelperPV.MasterEnumValueOf<EquipmentCategory, EquipmentKindKinds>(equipmentKindKind);
			}
			// Only these three categories add entries; any other category returns just the
			// kind-specific ones from the first switch.
			switch (newCategory)
			{
				case EquipmentCategory.TractorPulledEquipment:
					equipmentKindInfos.Add(EquipmentKindInfo.CapacityUnit);
					equipmentKindInfos.Add(EquipmentKindInfo.Comment);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceAntennaCenter);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceAntennaRearAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceBetweenAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DirectionalWheels);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceEquipmentRearAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DistAttachToAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DistAxleToWork);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceRearAxleFrontCoupling);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceRearAxleRearCoupling);
					equipmentKindInfos.Add(EquipmentKindInfo.DoubtfulBackIndication);
					equipmentKindInfos.Add(EquipmentKindInfo.AttachType);
					equipmentKindInfos.Add(EquipmentKindInfo.FarmGroupId);
					equipmentKindInfos.Add(EquipmentKindInfo.IsMotorized);
					equipmentKindInfos.Add(EquipmentKindInfo.Marker);
					equipmentKindInfos.Add(EquipmentKindInfo.MarkingWidth);
					equipmentKindInfos.Add(EquipmentKindInfo.CategoryType);
					equipmentKindInfos.Add(EquipmentKindInfo.NbrOfErasing);
					equipmentKindInfos.Add(EquipmentKindInfo.NbrOfLockProduct);
					equipmentKindInfos.Add(EquipmentKindInfo.NbrOfNoNozzle);
					equipmentKindInfos.Add(EquipmentKindInfo.NbrOfAcquisitionSensor);
					equipmentKindInfos.Add(EquipmentKindInfo.NbrOfSectionOff);
					equipmentKindInfos.Add(EquipmentKindInfo.NbrOfSeeding);
					equipmentKindInfos.Add(EquipmentKindInfo.ModelReference);
					equipmentKindInfos.Add(EquipmentKindInfo.Name);
					equipmentKindInfos.Add(EquipmentKindInfo.OffsetSide);
					equipmentKindInfos.Add(EquipmentKindInfo.OffsetValue);
					equipmentKindInfos.Add(EquipmentKindInfo.PositionAntenna);
					equipmentKindInfos.Add(EquipmentKindInfo.Section1);
					equipmentKindInfos.Add(EquipmentKindInfo.Section2);
					equipmentKindInfos.Add(EquipmentKindInfo.Section3);
					equipmentKindInfos.Add(EquipmentKindInfo.Section4);
					equipmentKindInfos.Add(EquipmentKindInfo.Section5);
					equipmentKindInfos.Add(EquipmentKindInfo.Section6);
					equipmentKindInfos.Add(EquipmentKindInfo.Section7);
					equipmentKindInfos.Add(EquipmentKindInfo.Section8);
					equipmentKindInfos.Add(EquipmentKindInfo.SectionCount);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingMarkeringWidth);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingMode);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingOffset);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingOneCount);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingToolTwoWidth);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingTwoCount);
					equipmentKindInfos.Add(EquipmentKindInfo.SpeedMax);
					equipmentKindInfos.Add(EquipmentKindInfo.StateAtStop);
					equipmentKindInfos.Add(EquipmentKindInfo.StateManual);
					equipmentKindInfos.Add(EquipmentKindInfo.Width);
					equipmentKindInfos.Add(EquipmentKindInfo.WidthCover);
					equipmentKindInfos.Add(EquipmentKindInfo.PositionEquipment);
					break;
				// The Tractor list is short and holds none of the guidance geometry entries that
				// the other two categories list.
				case EquipmentCategory.Tractor:
					equipmentKindInfos.Add(EquipmentKindInfo.HeightAntenna);
					equipmentKindInfos.Add(EquipmentKindInfo.HelpSection);
					equipmentKindInfos.Add(EquipmentKindInfo.Image);
					equipmentKindInfos.Add(EquipmentKindInfo.Power);
					equipmentKindInfos.Add(EquipmentKindInfo.ProductionYear);
					equipmentKindInfos.Add(EquipmentKindInfo.IsVisible);
					break;
				case EquipmentCategory.SelfPropelled:
					equipmentKindInfos.Add(EquipmentKindInfo.Brand);
					equipmentKindInfos.Add(EquipmentKindInfo.CapacityUnit);
					equipmentKindInfos.Add(EquipmentKindInfo.Comment);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceAntennaCenter);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceAntennaRearAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceBetweenAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DirectionalWheels);
					equipmentKindInfos.Add(EquipmentKindInfo.DistanceEquipmentRearAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DistAttachToAxle);
					equipmentKindInfos.Add(EquipmentKindInfo.DistAxleToWork);
				    equipmentKindInfos.Add(EquipmentKindInfo.DistanceRearAxleFrontCoupling);
				    equipmentKindInfos.Add(EquipmentKindInfo.DistanceRearAxleRearCoupling);
					equipmentKindInfos.Add(EquipmentKindInfo.DoubtfulBackIndication);
					equipmentKindInfos.Add(EquipmentKindInfo.FarmGroupId);
					equipmentKindInfos.Add(EquipmentKindInfo.FuelConsumption);
					equipmentKindInfos.Add(EquipmentKindInfo.Height);
					equipmentKindInfos.Add(EquipmentKindInfo.HeightAntenna);
					equipmentKindInfos.Add(EquipmentKindInfo.HelpSection);
					equipmentKindInfos.Add(EquipmentKindInfo.Image);
					equipmentKindInfos.Add(EquipmentKindInfo.IsVisible);
					equipmentKindInfos.Add(EquipmentKindInfo.Length);
					equipmentKindInfos.Add(EquipmentKindInfo.NbrOfAcquisitionSensor);
					equipmentKindInfos.Add(EquipmentKindInfo.ModelReference);
					equipmentKindInfos.Add(EquipmentKindInfo.Name);
					equipmentKindInfos.Add(EquipmentKindInfo.OffsetSide);
					equipmentKindInfos.Add(EquipmentKindInfo.OffsetValue);
					equipmentKindInfos.Add(EquipmentKindInfo.PositionAntenna);
					equipmentKindInfos.Add(EquipmentKindInfo.Section1);
					equipmentKindInfos.Add(EquipmentKindInfo.Section2);
					equipmentKindInfos.Add(EquipmentKindInfo.Section3);
					equipmentKindInfos.Add(EquipmentKindInfo.Section4);
					equipmentKindInfos.Add(EquipmentKindInfo.Section5);
					equipmentKindInfos.Add(EquipmentKindInfo.Section6);
					equipmentKindInfos.Add(EquipmentKindInfo.Section7);
					equipmentKindInfos.Add(EquipmentKindInfo.Section8);
					equipmentKindInfos.Add(EquipmentKindInfo.SectionCount);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingMarkeringWidth);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingMode);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingOffset);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingOneCount);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingToolTwoWidth);
					equipmentKindInfos.Add(EquipmentKindInfo.SequencingTwoCount);
					equipmentKindInfos.Add(EquipmentKindInfo.SpeedMax);
					equipmentKindInfos.Add(EquipmentKindInfo.StateAtStop);
					equipmentKindInfos.Add(EquipmentKindInfo.StateManual);
					equipmentKindInfos.Add(EquipmentKindInfo.Width);
					equipmentKindInfos.Add(EquipmentKindInfo.WidthCover);
					break;
			}
			return equipmentKindInfos;
		}

		/// <summary>Method that return if the equipmentKind has a capacity</summary>
		/// <param name="equipmentKindKinds">EquipmentKindKinds</param>
		/// <returns>bool</returns>
		public bool IsEquipmentKindHasACapacity(EquipmentKindKinds equipmentKindKinds)
		{
			// No category list holds Capacity, so this is true only for kinds that add it in the
			// first switch: TractorDragsAndTowedImplements, YardAndGardenMachinery and
			// AAImplement.
			return GetEquipmentKindInfos(equipmentKindKinds).Contains(EquipmentKindInfo.Capacity);
		}

		/// <summary>Method that check the estaures lost during the equipmentKind is changing.</summary>
		/// <param name="newEquipmentKind">The new equipmentKind of the modified Equipment</param>
		/// <param name="isEquipmentGuidanceCheck">Allow to say if checking EquipmentGuidance</param>
		/// <param name="updatingEquipment">The modified Equipment</param>
		/// <returns>The EquipmentKindInfos which are lost</returns>
		public List<EquipmentKindInfo> CheckEquipmentKindChanging(EquipmentKindKinds newEquipmentKind, bool isEquipmentGuidanceCheck, Common.Equipment.Equipment updatingEquipment)
		{
			// Both the equipment and its guidance go through the helper's null check, since
			// guidance values are read by reflection further down.
			ParameterHelper.CheckNullParameter(updatingEquipment, "updatingEquipment");
			ParameterHelper.CheckNullParameter(updatingEquipment.EquipmentGuidance, "equipmentGuidance");

			List<EquipmentKindInfo> lostEquipmentKindInfo = new List<EquipmentKindInfo>();
			// The stored id is cast straight to the enum, so it must hold the enum's numeric
			// value.
			List<EquipmentKindInfo> oldEquipmentKindInfos = GetEquipmentKindInfos((EquipmentKindKinds)updatingEquipment.EquipmentKindId);

			// If the current kind yields no entries, None for example, nothing is reported as
			// lost, whatever the new kind is.
			if (oldEquipmentKindInfos != null && oldEquipmentKindInfos.Any())
			{
				List<EquipmentKindInfo> newEquipmentKindInfos = GetEquipmentKindInfos(newEquipmentKind);
				if (oldEquipmentKindInfos != null && oldEquipmentKindInfos.Any() && newEquipmentKindInfos != oldEquipmentKindInfos)
				{
					// Every enum value is tried and kept only when the old kind lists it and the
					// new kind does not; going from AAImplement to AATrailedSprayer, for example,
					// makes ManualApplication and Capacity candidates, alongside any category
					// entries the two kinds do not share.
					foreach (EquipmentKindInfo currentEquipmentKindInfo in Enum.GetValues(typeof(EquipmentKindInfo)))
					{
						if (currentEquipmentKindInfo != EquipmentKindInfo.None && CompareEquipmentKindInfos(oldEquipmentKindInfos, newEquipmentKindInfos, currentEquipmentKindInfo))
						{
							bool isEquipmentGuidance = false;
							// Each enum name must match a property name: EquipmentGuidance is
							// searched first, then Equipment, so a name present on both is read
							// from the guidance.
							PropertyInfo equipmentKindInfoProperty = typeof(EquipmentGuidance).GetProperty(currentEquipmentKindInfo.ToString());
							if (equipmentKindInfoProperty == null)
							{
								isEquipmentGuidance = false;
								equipmentKindInfoProperty = typeof(Common.Equipment.Equipment).GetProperty(currentEquipmentKindInfo.ToString());
							}
							else
							{
								// With guidance checking off, entries that live on the guidance
								// are skipped entirely and never reported.
								if (!isEquipmentGuidanceCheck)
								{
									continue;
								}
								isEquipmentGuidance = true;
							}
							Type propertyInfoType = equipmentKindInfoProperty.PropertyType;
							object propertyValue;
							// The property must be read from the object of the type it was found
							// on, which is why the flag set above picks the guidance or the
							// equipment.
							if (isEquipmentGuidance)
							{
								propertyValue = equipmentKindInfoProperty.GetValue(updatingEquipment.EquipmentGuidance, null);
							}
							else
							{
								propertyValue = equipmentKindInfoProperty.GetValue(updatingEquipment, null);
							}
							// A value counts as data that would be lost only by its type's rule:
							// Int16 non-zero (negatives count), Int32 and decimal above zero,
							// nullable decimal with any value, non-empty string, nullable bool
							// exactly true. Properties of other types are never reported, and a
							// ManualApplication of false or null is not counted as lost.
							if (propertyInfoType == typeof(Int16) && (Int16)propertyValue != 0
								|| propertyInfoType == typeof(String) && !string.IsNullOrEmpty((String)propertyValue)
								|| propertyInfoType == typeof(decimal) && (decimal)propertyValue > 0
								|| propertyInfoType == typeof(decimal?) && ((decimal?)propertyValue).HasValue
								|| propertyInfoType == typeof(Int32) && (Int32)propertyValue > 0
								|| propertyInfoType == typeof(bool?) && (bool?)propertyValue == true)
							{
								// Each entry appears at most once, in the order the enum declares
								// its values.
								lostEquipmentKindInfo.Add(currentEquipmentKindInfo);
							}
						}
					}
				}
			}
			return lostEquipmentKindInfo;
		}

		/// <summary>Compare two sets of EquipmentKindInfos.</summary>
		/// <param name="oldEquipmentKindInfos">The old EquipmentKindInfos</param>
		/// <param name="newEquipmentKindInfos">The new EquipmentKindInfos</param>
		/// <param name="equipmentKindInfosToCompare">EquipmentKindInfos that are to be compared</param>
		/// <returns>True if all oldEquipmentKindInfos contain equipmentKindInfos to compare and the newOnes don't, otherwize False</returns>
		private bool CompareEquipmentKindInfos(List<EquipmentKindInfo> oldEquipmentKindInfos, List<EquipmentKindInfo> newEquipmentKindInfos, EquipmentKindInfo equipmentKindInfosToCompare)
		{
			// True only for an entry the old list holds and the new list lacks; an entry in
			// neither list or in both gives false.
			return oldEquipmentKindInfos.Contains(equipmentKindInfosToCompare) && !newEquipmentKindInfos.Contains(equipmentKindInfosToCompare);
		}

		/// <summary>Calculates the is motorized.</summary>
		/// <param name="equipments">The equipments.</param>
		/// <returns>The equipment collection.</returns>
		public EquipmentCollection CalcIsMotorized(EquipmentCollection equipments)
		{
			// The items of the returned collection get their guidance IsMotorized overwritten;
			// each item whose kind is not None needs a non-null guidance.
			ParameterHelper.CheckNullParameter(equipments, "equipments");

			EquipmentCollection response = new EquipmentCollection(equipments);
			foreach (Common.Equipment.Equipment equipment in response)
			{
				// The numeric kind id is turned into text with the invariant culture and parsed
				// back into the enum by EnumHelper.
				EquipmentKindKinds equipmentKind = EnumHelper.GetValueOfEnum<EquipmentKindKinds>(equipment.EquipmentKindId.ToString(CultureInfo.InvariantCulture));
				if (equipmentKind != EquipmentKindKinds.None)
				{
					EquipmentCategory equipmentCategory = EnumHelperPV.MasterEnumValueOf<EquipmentCategory, EquipmentKindKinds>(equipmentKind);
					// Tractor becomes 1 and TractorPulledEquipment 0, while SelfPropelled follows
					// the equipment's own flag: 1 gives 1 and any other value gives 0. Other
					// categories keep their current value.
					if (equipmentCategory == EquipmentCategory.Tractor)
					{
						equipment.EquipmentGuidance.IsMotorized = 1;
					}
					else if (equipmentCategory == EquipmentCategory.TractorPulledEquipment)
					{
						equipment.EquipmentGuidance.IsMotorized = 0;
					}
					else if (equipmentCategory == EquipmentCategory.SelfPropelled)
					{
						if (equipment.IsSelfPropelled == 1)
						{
							equipment.EquipmentGuidance.IsMotorized = 1;
						}
						else
						{
							equipment.EquipmentGuidance.IsMotorized = 0;
						}
					}
				}
			}
			return response;
		}

	    /// <summary>
	    /// Static, so callers need no instance. A Denied Siex right always wins; otherwise only the
	    /// AAImplement kind id gets AllowedAndEditable. A null id never equals the converted int,
	    /// so it is Denied as well, and an allowed right with a Tractor id still returns Denied.
	    /// </summary>
	    public static RightType CalcManualApplicationRightType(RightType siexRightType, int? equipmentKindId)
	    {
	        if (siexRightType == RightType.Denied)
	        {
	            return RightType.Denied;
	        }
	        if (equipmentKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(EquipmentKindKinds.AAImplement)))
	        {
	            return RightType.AllowedAndEditable;
	        }
	        return RightType.Denied;
	    }
	}
}
