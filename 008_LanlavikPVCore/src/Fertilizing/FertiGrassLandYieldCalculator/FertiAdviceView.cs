/*
 * Describes a view over a FertiAdvice entity that exposes its linked pasture as a read-only
 * PastureView. The view base resolves the pasture through static property descriptors keyed by
 * name.
 */
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Fertilizing;
using permissions = Lanlavik.PV.Core.Fertilizing;
using utils = Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator
{
	#region FertiAdvice view
	public class FertiAdviceView : EntityViewBase<FertiAdvice>
	{
		#region Fields

		#region View instance property

		/// <summary>
		/// Instance descriptor pairing the FertiAdvice entity type with this view type.
		/// </summary>
		public static readonly EntityInstanceProperty<FertiAdvice, FertiAdviceView> FertiAdviceViewInstance = new EntityInstanceProperty<FertiAdvice, FertiAdviceView>();

		#endregion

		#region Pasture reference property

		public static readonly EntityReferenceProperty<FertiAdvice, FertiAdviceView, Pasture, PastureView> PastureProperty = new EntityReferenceProperty<FertiAdvice, FertiAdviceView, Pasture, PastureView>("Pasture");
		/// <summary>
		/// Read-only here: the pasture is fetched through the reference descriptor, and no setter
		/// is declared.
		/// </summary>
		public PastureView Pasture { get { return GetValue<PastureView>(PastureProperty); } }

		#endregion


		#endregion
	}
	#endregion
}
