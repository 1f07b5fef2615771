using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Equipment.InputEquipment {

	public class EquipmentGuidanceView: EntityViewBase<EquipmentGuidance> {
		
		/// <summary>
		/// Propriété d'instance de l'entité EquipmentGuidance
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<EquipmentGuidance, EquipmentGuidanceView> EquipmentGuidanceViewInstance = new EntityInstanceProperty<EquipmentGuidance, EquipmentGuidanceView>();
		
		/// <summary>
		/// Propriété identifiant de l'EquipmentGuidance associé à cette EquipmentGuidanceView
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Guid> EquipmentIdProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Guid>("EquipmentId");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété EquipmentId
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid EquipmentId {
			get { return GetValue( EquipmentIdProperty); }
			set { SetValue( EquipmentIdProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité IsMotorized
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>> IsMotorizedProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>>("IsMotorized");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété IsMotorized
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int16> IsMotorized {
			get { return GetValue( IsMotorizedProperty); }
			set { SetValue( IsMotorizedProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Width
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> WidthProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Width");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Width
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Width {
			get { return GetValue( WidthProperty); }
			set { SetValue( WidthProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité WidthCover
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> WidthCoverProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("WidthCover");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété WidthCover
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> WidthCover {
			get { return GetValue( WidthCoverProperty); }
			set { SetValue( WidthCoverProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité HelpSection
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>> HelpSectionProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>>("HelpSection");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété HelpSection
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int16> HelpSection {
			get { return GetValue( HelpSectionProperty); }
			set { SetValue( HelpSectionProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité SectionCount
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> SectionCountProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("SectionCount");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété SectionCount
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> SectionCount {
			get { return GetValue( SectionCountProperty); }
			set { SetValue( SectionCountProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section1
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section1Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section1");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section1
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section1 {
			get { return GetValue( Section1Property); }
			set { SetValue( Section1Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section2
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section2Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section2");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section2
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section2 {
			get { return GetValue( Section2Property); }
			set { SetValue( Section2Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section3
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section3Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section3");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section3
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section3 {
			get { return GetValue( Section3Property); }
			set { SetValue( Section3Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section4
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section4Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section4");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section4
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section4 {
			get { return GetValue( Section4Property); }
			set { SetValue( Section4Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section5
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section5Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section5");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section5
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section5 {
			get { return GetValue( Section5Property); }
			set { SetValue( Section5Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section6
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section6Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section6");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section6
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section6 {
			get { return GetValue( Section6Property); }
			set { SetValue( Section6Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section7
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section7Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section7");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section7
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section7 {
			get { return GetValue( Section7Property); }
			set { SetValue( Section7Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité Section8
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> Section8Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("Section8");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété Section8
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Section8 {
			get { return GetValue( Section8Property); }
			set { SetValue( Section8Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité AttachPoint
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> AttachPointProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("AttachPoint");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété AttachPoint
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> AttachPoint {
			get { return GetValue( AttachPointProperty); }
			set { SetValue( AttachPointProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité PositionEquipment
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, PositionEquipment> PositionEquipmentProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, PositionEquipment>("PositionEquipment");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété PositionEquipment
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PositionEquipment PositionEquipment {
			get { return GetValue( PositionEquipmentProperty); }
			set { SetValue( PositionEquipmentProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité OffsetSide
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, OffsetSide> OffsetSideProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, OffsetSide>("OffsetSide");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété OffsetSide
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OffsetSide OffsetSide {
			get { return GetValue( OffsetSideProperty); }
			set { SetValue( OffsetSideProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité OffsetValue
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> OffsetValueProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("OffsetValue");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété OffsetValue
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> OffsetValue {
			get { return GetValue( OffsetValueProperty); }
			set { SetValue( OffsetValueProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DirectionalWheels
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, DirectionalWheels> DirectionalWheelsProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, DirectionalWheels>("DirectionalWheels");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DirectionalWheels
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DirectionalWheels DirectionalWheels {
			get { return GetValue( DirectionalWheelsProperty); }
			set { SetValue( DirectionalWheelsProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistanceBetweenAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistanceBetweenAxleProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistanceBetweenAxle");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistanceBetweenAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistanceBetweenAxle {
			get { return GetValue( DistanceBetweenAxleProperty); }
			set { SetValue( DistanceBetweenAxleProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité PositionAntenna
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, PositionAntenna> PositionAntennaProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, PositionAntenna>("PositionAntenna");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété PositionAntenna
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PositionAntenna PositionAntenna {
			get { return GetValue( PositionAntennaProperty); }
			set { SetValue( PositionAntennaProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistanceAntennaCenter
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistanceAntennaCenterProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistanceAntennaCenter");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistanceAntennaCenter
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistanceAntennaCenter {
			get { return GetValue( DistanceAntennaCenterProperty); }
			set { SetValue( DistanceAntennaCenterProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistanceAntennaRearAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistanceAntennaRearAxleProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistanceAntennaRearAxle");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistanceAntennaRearAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistanceAntennaRearAxle {
			get { return GetValue( DistanceAntennaRearAxleProperty); }
			set { SetValue( DistanceAntennaRearAxleProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistanceRearAxleRearCoupling
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistanceRearAxleRearCouplingProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistanceRearAxleRearCoupling");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistanceRearAxleRearCoupling
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistanceRearAxleRearCoupling {
			get { return GetValue( DistanceRearAxleRearCouplingProperty); }
			set { SetValue( DistanceRearAxleRearCouplingProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistanceRearAxleFrontCoupling
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistanceRearAxleFrontCouplingProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistanceRearAxleFrontCoupling");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistanceRearAxleFrontCoupling
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistanceRearAxleFrontCoupling {
			get { return GetValue( DistanceRearAxleFrontCouplingProperty); }
			set { SetValue( DistanceRearAxleFrontCouplingProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité HeightAntenna
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> HeightAntennaProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("HeightAntenna");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété HeightAntenna
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> HeightAntenna {
			get { return GetValue( HeightAntennaProperty); }
			set { SetValue( HeightAntennaProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistanceEquipmentRearAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistanceEquipmentRearAxleProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistanceEquipmentRearAxle");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistanceEquipmentRearAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistanceEquipmentRearAxle {
			get { return GetValue( DistanceEquipmentRearAxleProperty); }
			set { SetValue( DistanceEquipmentRearAxleProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité SequencingMode
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, SequencingMode> SequencingModeProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, SequencingMode>("SequencingMode");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété SequencingMode
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public SequencingMode SequencingMode {
			get { return GetValue( SequencingModeProperty); }
			set { SetValue( SequencingModeProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité SequencingOneCount
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> SequencingOneCountProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("SequencingOneCount");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété SequencingOneCount
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> SequencingOneCount {
			get { return GetValue( SequencingOneCountProperty); }
			set { SetValue( SequencingOneCountProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité SequencingToolTwoWidth
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> SequencingToolTwoWidthProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("SequencingToolTwoWidth");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété SequencingToolTwoWidth
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> SequencingToolTwoWidth {
			get { return GetValue( SequencingToolTwoWidthProperty); }
			set { SetValue( SequencingToolTwoWidthProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité SequencingTwoCount
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> SequencingTwoCountProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("SequencingTwoCount");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété SequencingTwoCount
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> SequencingTwoCount {
			get { return GetValue( SequencingTwoCountProperty); }
			set { SetValue( SequencingTwoCountProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité SequencingOffset
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> SequencingOffsetProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("SequencingOffset");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété SequencingOffset
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> SequencingOffset {
			get { return GetValue( SequencingOffsetProperty); }
			set { SetValue( SequencingOffsetProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité AttachType
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, AttachType> AttachTypeProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, AttachType>("AttachType");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété AttachType
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public AttachType AttachType {
			get { return GetValue( AttachTypeProperty); }
			set { SetValue( AttachTypeProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistAttachToAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistAttachToAxleProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistAttachToAxle");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistAttachToAxle
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistAttachToAxle {
			get { return GetValue( DistAttachToAxleProperty); }
			set { SetValue( DistAttachToAxleProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité DistAxleToWork
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> DistAxleToWorkProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("DistAxleToWork");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété DistAxleToWork
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> DistAxleToWork {
			get { return GetValue( DistAxleToWorkProperty); }
			set { SetValue( DistAxleToWorkProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzOpen
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzOpenProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzOpen");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzOpen
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzOpen {
			get { return GetValue( NozzOpenProperty); }
			set { SetValue( NozzOpenProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzClose
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzCloseProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzClose");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzClose
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzClose {
			get { return GetValue( NozzCloseProperty); }
			set { SetValue( NozzCloseProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzCover
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzCoverProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzCover");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzCover
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzCover {
			get { return GetValue( NozzCoverProperty); }
			set { SetValue( NozzCoverProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité StateManual
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>> StateManualProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>>("StateManual");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété StateManual
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int16> StateManual {
			get { return GetValue( StateManualProperty); }
			set { SetValue( StateManualProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité StateAtStop
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>> StateAtStopProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int16>>("StateAtStop");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété StateAtStop
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int16> StateAtStop {
			get { return GetValue( StateAtStopProperty); }
			set { SetValue( StateAtStopProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité OpenCloseTime
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> OpenCloseTimeProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("OpenCloseTime");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété OpenCloseTime
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> OpenCloseTime {
			get { return GetValue( OpenCloseTimeProperty); }
			set { SetValue( OpenCloseTimeProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum1
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum1Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum1");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum1
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum1 {
			get { return GetValue( NozzNum1Property); }
			set { SetValue( NozzNum1Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum2
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum2Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum2");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum2
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum2 {
			get { return GetValue( NozzNum2Property); }
			set { SetValue( NozzNum2Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum3
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum3Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum3");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum3
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum3 {
			get { return GetValue( NozzNum3Property); }
			set { SetValue( NozzNum3Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum4
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum4Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum4");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum4
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum4 {
			get { return GetValue( NozzNum4Property); }
			set { SetValue( NozzNum4Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum5
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum5Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum5");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum5
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum5 {
			get { return GetValue( NozzNum5Property); }
			set { SetValue( NozzNum5Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum6
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum6Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum6");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum6
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum6 {
			get { return GetValue( NozzNum6Property); }
			set { SetValue( NozzNum6Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum7
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum7Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum7");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum7
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum7 {
			get { return GetValue( NozzNum7Property); }
			set { SetValue( NozzNum7Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum8
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum8Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum8");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum8
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum8 {
			get { return GetValue( NozzNum8Property); }
			set { SetValue( NozzNum8Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum9
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum9Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum9");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum9
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum9 {
			get { return GetValue( NozzNum9Property); }
			set { SetValue( NozzNum9Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum10
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum10Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum10");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum10
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum10 {
			get { return GetValue( NozzNum10Property); }
			set { SetValue( NozzNum10Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum11
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum11Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum11");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum11
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum11 {
			get { return GetValue( NozzNum11Property); }
			set { SetValue( NozzNum11Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum12
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum12Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum12");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum12
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum12 {
			get { return GetValue( NozzNum12Property); }
			set { SetValue( NozzNum12Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum13
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum13Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum13");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum13
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum13 {
			get { return GetValue( NozzNum13Property); }
			set { SetValue( NozzNum13Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum14
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum14Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum14");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum14
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum14 {
			get { return GetValue( NozzNum14Property); }
			set { SetValue( NozzNum14Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum15
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum15Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum15");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum15
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum15 {
			get { return GetValue( NozzNum15Property); }
			set { SetValue( NozzNum15Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité NozzNum16
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> NozzNum16Property = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("NozzNum16");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété NozzNum16
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> NozzNum16 {
			get { return GetValue( NozzNum16Property); }
			set { SetValue( NozzNum16Property, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité AGAgrAV
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> AGAgrAVProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("AGAgrAV");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété AGAgrAV
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> AGAgrAV {
			get { return GetValue( AGAgrAVProperty); }
			set { SetValue( AGAgrAVProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité AGAgrAR
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> AGAgrARProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("AGAgrAR");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété AGAgrAR
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> AGAgrAR {
			get { return GetValue( AGAgrARProperty); }
			set { SetValue( AGAgrARProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité AGAcqui
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>> AGAcquiProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<Int32>>("AGAcqui");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété AGAcqui
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> AGAcqui {
			get { return GetValue( AGAcquiProperty); }
			set { SetValue( AGAcquiProperty, value); }
		}
		
		/// <summary>
		/// Propriété de l'entité SequencingMarkeringWidth
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>> SequencingMarkeringWidthProperty = new EntityValueProperty<EquipmentGuidance, EquipmentGuidanceView, Nullable<decimal>>("SequencingMarkeringWidth");
		
		/// <summary>
		/// Propriété d'accès à la valeur de la propriété SequencingMarkeringWidth
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> SequencingMarkeringWidth {
			get { return GetValue( SequencingMarkeringWidthProperty); }
			set { SetValue( SequencingMarkeringWidthProperty, value); }
		}

		/// <summary>
		/// Initialisation des propriétés liées à la propriété <see cref="EquipmentGuidance.IsSelfPropelled"/>
		/// </summary>
		public void InitializeIsSelfPropelledLinkedProperties(EquipmentCategory equipmentCategory)
		{
			var equipmentGuidance = new EquipmentRule().InitializeEquipmentGuidance(Guid.Empty, equipmentCategory);
			this.BeginEdit();
			DistanceBetweenAxle = equipmentGuidance.DistanceBetweenAxle;
			DistanceAntennaRearAxle = equipmentGuidance.DistanceAntennaRearAxle;
			DirectionalWheels = equipmentGuidance.DirectionalWheels;
		}
	}
}
