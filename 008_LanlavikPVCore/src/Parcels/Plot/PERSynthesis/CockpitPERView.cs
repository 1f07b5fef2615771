/*
 * Gives typed, read-only access to a CockpitPER entity and to three related synthesis entities,
 * each wrapped in its own view class. Each relation has a static EntityReferenceProperty
 * descriptor, built from the entity type, this view type, the target entity type and the target
 * view type, plus a string name. A matching instance property passes that descriptor to
 * base.GetValue to get the related view. Because the descriptors are static, one instance of each
 * is shared by every CockpitPERView.
 */
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
	/// <summary>
	/// The base class is closed over CockpitPER, so the GetValue calls below read from a CockpitPER
	/// and return views typed as the descriptor's fourth type argument.
	/// </summary>
	public class CockpitPERView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER>
	{
		
		/// <summary>
		/// Static descriptor for the view as a whole, built with no name argument, unlike the
		/// reference descriptors below.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView> CockpitPERViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView>();
		/// <summary>
		/// The string "PLVHSynthesis" is the relation name held by this descriptor, and it matches
		/// the property name below. Renaming one without the other breaks the name match.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.PLVHSynthesisView> PLVHSynthesisProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesis, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.PLVHSynthesisView>("PLVHSynthesis");
		/// <summary>
		/// Reads through the shared static descriptor above. No value is stored on the instance, so
		/// each call goes back to the base class.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.PLVHSynthesisView PLVHSynthesis { get { return base.GetValue(PLVHSynthesisProperty); } }
		
		/// <summary>
		/// Same pattern as PLVHSynthesisProperty, keyed by "OFAGCropSynthesis" and typed to
		/// OFAGCropSynthesisView.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.OFAGCropSynthesis, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.OFAGCropSynthesisView> OFAGCropSynthesisProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.OFAGCropSynthesis, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.OFAGCropSynthesisView>("OFAGCropSynthesis");
		/// <summary>
		/// Reads the OFAGCropSynthesis relation through its static descriptor, by way of the base
		/// GetValue.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.OFAGCropSynthesisView OFAGCropSynthesis { get { return base.GetValue(OFAGCropSynthesisProperty); } }
		
		/// <summary>
		/// Descriptor for the third relation, keyed by "SuissBilanzSynthesis". It follows the same
		/// four-type-argument layout as the two before it.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.SuissBilanzSynthesis, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.SuissBilanzSynthesisView> SuissBilanzSynthesisProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.CockpitPER, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.CockpitPERView, Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.SuissBilanzSynthesis, Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.SuissBilanzSynthesisView>("SuissBilanzSynthesis");
		/// <summary>
		/// Reads the SuissBilanzSynthesis relation through the descriptor above.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.SuissBilanzSynthesisView SuissBilanzSynthesis { get { return base.GetValue(SuissBilanzSynthesisProperty); } }
	}
}
