/*
 * Exposes a ManureDeposit entity as a view with three values: two nullable dates and a string.
 * Each value has a static descriptor field, and its property getter and setter pass that
 * descriptor to GetValue and SetValue. The static constructor hooks the Changing event of the two
 * date descriptors. Through one shared static handler per descriptor, a change to either date on
 * any view instance calls that instance's ClearBusinessResult. Effluent has no handler attached,
 * so changing it does not clear the business result.
 */
using System;
using System.Xml.Serialization;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	/// ManureDepositView
	/// </summary>
	// CodeGen is enabled
	public class ManureDepositView : EntityViewBase<ManureDeposit>
	{
		/// <summary>
		/// Descriptor for the view instance as a whole; unlike the value descriptors below, it
		/// takes no name string and has no matching instance property.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ManureDeposit, ManureDepositView> ManureDepositViewInstance = new EntityInstanceProperty<ManureDeposit, ManureDepositView>();
	
		/// <summary>
		/// The name string equals the wrapper property name DepositDate. The value is a nullable
		/// DateTime, so a deposit can carry no date at all.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ManureDeposit, ManureDepositView, System.Nullable<System.DateTime>> DepositDateProperty = new EntityValueProperty<ManureDeposit, ManureDepositView, System.Nullable<System.DateTime>>("DepositDate");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> DepositDate {
			get { return GetValue(DepositDateProperty); }
			set { SetValue(DepositDateProperty, value); }
		}
	
		/// <summary>
		/// Declared like DepositDate. Nothing in this class checks that the removal date comes
		/// after the deposit date.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ManureDeposit, ManureDepositView, System.Nullable<System.DateTime>> RemovalDateProperty = new EntityValueProperty<ManureDeposit, ManureDepositView, System.Nullable<System.DateTime>>("RemovalDate");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> RemovalDate {
			get { return GetValue(RemovalDateProperty); }
			set { SetValue(RemovalDateProperty, value); }
		}
	
		/// <summary>
		/// A plain string, so null is possible without a Nullable wrapper; no Changing handler is
		/// attached to this descriptor.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ManureDeposit, ManureDepositView, string> EffluentProperty = new EntityValueProperty<ManureDeposit, ManureDepositView, string>("Effluent");
	
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Effluent {
			get { return GetValue(EffluentProperty); }
			set { SetValue(EffluentProperty, value); }
		}
	
		/// <summary>
		/// The static constructor runs once, before the type is first used, and after the static
		/// field initializers, so both descriptors already exist when it casts them. A cast throws
		/// InvalidCastException if a descriptor is not an UpdatablePropertyDescriptor. Subscribing
		/// here rather than per instance means one static handler serves every view, and
		/// e.EntityView tells which view is changing.
		/// </summary>
		static ManureDepositView()
		{
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.ManureDeposit, Lanlavik.PV.Core.Parcels.Plot.InputPlot.ManureDepositView, System.Nullable<System.DateTime>>)DepositDateProperty).Changing += DepositDateProperty_Changing;
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.ManureDeposit, Lanlavik.PV.Core.Parcels.Plot.InputPlot.ManureDepositView, System.Nullable<System.DateTime>>)RemovalDateProperty).Changing += RemovalDateProperty_Changing;
		}
	
		/// <summary>
		/// Takes the view whose RemovalDate is changing from the event arguments and clears that
		/// view's business result.
		/// </summary>
		private static void RemovalDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ManureDeposit, ManureDepositView, System.Nullable<System.DateTime>> e)
		{
			ClearBusinessResult(e.EntityView);
		}
	
		/// <summary>
		/// Same effect as the RemovalDate handler, for a change of DepositDate.
		/// </summary>
		private static void DepositDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ManureDeposit, ManureDepositView, System.Nullable<System.DateTime>> e)
		{
			ClearBusinessResult(e.EntityView);
		}
	
		/// <summary>
		/// Shared by both handlers. It forwards to the instance method of the same name on the
		/// given view, so the view passed in must not be null.
		/// </summary>
		private static void ClearBusinessResult(ManureDepositView manureDepositView)
		{
			manureDepositView.ClearBusinessResult();
		}
	}
}
