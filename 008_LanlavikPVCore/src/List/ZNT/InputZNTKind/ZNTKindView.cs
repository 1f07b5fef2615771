using System;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.List.ZNT.InputZNTKind
{
	#region ZNTKindView

	/// <summary>
	/// Manage the client side view of zntKinds.
	/// Add precision on the entities.
	/// </summary>
	public class ZNTKindView : EntityViewBase<ZNTKind>
	{
		#region Static Members

		public static readonly EntityInstanceProperty<ZNTKind, ZNTKindView> ZNTKindViewInstance = new EntityInstanceProperty<ZNTKind, ZNTKindView>();

		public static readonly EntityValueProperty<ZNTKind, ZNTKindView, System.Guid> IdProperty = new EntityValueProperty<ZNTKind, ZNTKindView, System.Guid>("Id");
		public static readonly EntityValueProperty<ZNTKind, ZNTKindView, System.String> NameProperty = new EntityValueProperty<ZNTKind, ZNTKindView, System.String>("Name");
		public static readonly EntityValueProperty<ZNTKind, ZNTKindView, System.Int32> OrderProperty = new EntityValueProperty<ZNTKind, ZNTKindView, System.Int32>("Order");
		public static readonly EntityValueProperty<ZNTKind, ZNTKindView, System.String> CodeProperty = new EntityValueProperty<ZNTKind, ZNTKindView, System.String>("Code");
		/// <summary>
		/// IsReferential and IsVisible are held as Int16 flags compared with 0 and 1 rather than as
		/// booleans.
		/// </summary>
		public static readonly EntityValueProperty<ZNTKind, ZNTKindView, System.Int16> IsReferentialProperty = new EntityValueProperty<ZNTKind, ZNTKindView, System.Int16>("IsReferential");
		public static readonly EntityValueProperty<ZNTKind, ZNTKindView, System.Int16> IsVisibleProperty = new EntityValueProperty<ZNTKind, ZNTKindView, System.Int16>("IsVisible");

		/// <summary>
		/// The validation handler is attached once per type, so it runs for every ZNTKindView
		/// instance.
		/// </summary>
		static ZNTKindView()
		{
			//handle not null validation for mandatory property
			ZNTKindViewInstance.Validating += (sender, e) =>
			{
				var validationBusinessResult = new BusinessResult();

				// Required fields are checked on the entity being edited, not on the last
				// committed one.
				ZNTKindRule.CheckRequiredZNTKindFields(e.EntityView.UpdatingEntity, validationBusinessResult);

				//if contain a validation error, report it
				if (validationBusinessResult.HasViolations())
				{
					e.BusinessResult.Merge(validationBusinessResult);
				}
			};
		}
		#endregion

		#region Properties
		/// <summary>
		/// Get or set the Id.
		/// </summary>
		public Guid Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}
		/// <summary>
		/// Get or set the Name.
		/// </summary>
		public string Name
		{
			get { return GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}
		/// <summary>
		/// Get or set the Order.
		/// </summary>
		public int Order
		{
			get { return GetValue(OrderProperty); }
			set { SetValue(OrderProperty, value); }
		}
		/// <summary>
		/// Get or set the Code.
		/// </summary>
		public string Code
		{
			get { return GetValue(CodeProperty); }
			set { SetValue(CodeProperty, value); }
		}
		/// <summary>
		/// Get or set the IsReferential.
		/// </summary>
		public short IsReferential
		{
			get { return GetValue(IsReferentialProperty); }
			set { SetValue(IsReferentialProperty, value); }
		}
		/// <summary>
		/// Get or set the IsVisible.
		/// </summary>
		public short IsVisible
		{
			get { return GetValue(IsVisibleProperty); }
			set { SetValue(IsVisibleProperty, value); }
		}

		/// <summary>
		/// Drives whether the reference fields are editable in the form.
		/// </summary>
		public RightType IsReferentialRightType
		{
			get
			{
				CustomerKind solutionCustomerKind = FunctionManagerClientHelper.GetSolutionCustomerKind();
				// MO customers may edit every entry, reference ones included.
				if (solutionCustomerKind == CustomerKind.MO)
				{
					return RightType.Enable;
				}
				else if (IsReferential != 1)
				{
					return RightType.Enable;
				}
				return RightType.Readonly;
			}
		}
		#endregion
	}
	#endregion

	#region ZNTKindCollectionView

	/// <summary>
	/// Manage the client side view of zntKinds collections.
	/// Add precision on the collections.
	/// </summary>
	public class ZNTKindCollectionView : EntityViewBase<ZNTKindCollection>
	{
		#region Static Members

		public static readonly EntityInstanceProperty<ZNTKindCollection, ZNTKindCollectionView> ZNTKindCollectionViewInstance = new EntityInstanceProperty<ZNTKindCollection, ZNTKindCollectionView>();

		public static readonly EntityValueProperty<ZNTKindCollection, ZNTKindCollectionView, System.Int32> CapacityProperty = new EntityValueProperty<ZNTKindCollection, ZNTKindCollectionView, System.Int32>("Capacity");
		public static readonly EntityValueProperty<ZNTKindCollection, ZNTKindCollectionView, System.Int32> CountProperty = new EntityValueProperty<ZNTKindCollection, ZNTKindCollectionView, System.Int32>("Count");
		/// <summary>
		/// Item is read-only in this view; the collection items are reached through it but not
		/// replaced.
		/// </summary>
		public static readonly EntityReferenceProperty<ZNTKindCollection, ZNTKindCollectionView, PV.Common.List.ZNT.ZNTKind, ZNTKindView> ItemProperty = new EntityReferenceProperty<ZNTKindCollection, ZNTKindCollectionView, PV.Common.List.ZNT.ZNTKind, ZNTKindView>("Item");

		#endregion

		#region Properties

		/// <summary>
		/// Get or set the value of Lanlavik.PV.Common.List.ZNT.ZNTKindCollection.Capacity
		/// </summary>
		public int Capacity
		{
			get { return GetValue(CapacityProperty); }
			set { SetValue(CapacityProperty, value); }
		}

		/// <summary>
		/// Get or set the value of Lanlavik.PV.Common.List.ZNT.ZNTKindCollection.Count
		/// </summary>
		public int Count
		{
			get { return GetValue(CountProperty); }
			set { SetValue(CountProperty, value); }
		}

		/// <summary>
		/// Get the value of Lanlavik.PV.Common.List.ZNT.ZNTKindCollection.Item
		/// </summary>
		public ZNTKindView Item
		{
			get { return GetValue(ItemProperty); }
		}

		#endregion
	}
	#endregion
}
