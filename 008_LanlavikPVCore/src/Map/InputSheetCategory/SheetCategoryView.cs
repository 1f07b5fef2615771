using System;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Map.Config.SheetCategory;

namespace Lanlavik.PV.Core.Map.InputSheetCategory
{
	/// <summary>
	/// Represents an editable view of an entity.
	/// </summary>
	/// <remarks>
	/// This type is derived from <see cref="EntityView{IEntity}"/> type and normalizes it for type <see cref="SheetCategory"/>.
	/// </remarks>
	public partial class SheetCategoryView : EntityViewBase<SheetCategory>
	{
		/// <summary>
		/// Provides metadata allowing to get an instance of <see cref="SheetCategoryView"/> in the current <i>application context</i>.
		/// </summary>
		public static readonly EntityInstanceProperty<SheetCategory, SheetCategoryView> SheetCategoryViewInstance = new EntityInstanceProperty<SheetCategory, SheetCategoryView>();

		/// <summary>
		/// Represents the instance of <see cref="PropertyDescriptor"/> for view property <c>Id</c>.
		/// </summary>
		public static readonly EntityValueProperty<SheetCategory, SheetCategoryView, Guid> IdProperty = new EntityValueProperty<SheetCategory, SheetCategoryView, Guid>("Id");
		
		/// <summary>
		/// Gets or sets the value of the public view property <c>Id</c>.
		/// </summary>
		public Guid Id
		{
			get
			{
				return GetValue<Guid>(IdProperty);
			}
			set
			{
				SetValue<Guid>(IdProperty, value);
			}
		}

		/// <summary>
		/// Represents the instance of <see cref="PropertyDescriptor"/> for view property <c>Name</c>.
		/// </summary>
		public static readonly EntityValueProperty<SheetCategory, SheetCategoryView, String> NameProperty = new EntityValueProperty<SheetCategory, SheetCategoryView, String>("Name");
		
		/// <summary>
		/// Gets or sets the value of the public view property <c>Name</c>.
		/// </summary>
		public String Name
		{
			get
			{
				return GetValue<String>(NameProperty);
			}
			set
			{
				SetValue<String>(NameProperty, value);
			}
		}

		/// <summary>
		/// Represents the instance of <see cref="PropertyDescriptor"/> for view property <c>DomainId</c>.
		/// </summary>
		public static readonly EntityValueProperty<SheetCategory, SheetCategoryView, Int32> DomainIdProperty = new EntityValueProperty<SheetCategory, SheetCategoryView, Int32>("DomainId");
		
		/// <summary>
		/// Gets or sets the value of the public view property <c>DomainId</c>.
		/// </summary>
		public Int32 DomainId
		{
			get
			{
				return GetValue<Int32>(DomainIdProperty);
			}
			set
			{
				SetValue<Int32>(DomainIdProperty, value);
			}
		}

		/// <summary>
		/// Runs once per type, so every SheetCategoryView shares these two handlers and no instance
		/// subscribes again.
		/// </summary>
		static SheetCategoryView()
		{
			SheetCategoryViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<SheetCategory, SheetCategoryView>>(SheetCategoryViewInstance_Validating);
			SheetCategoryViewInstance.Initialized += new EventHandler<EntityInstancePropertyInitializedEventArgs<SheetCategory, SheetCategoryView>>(SheetCategoryViewInstance_Initialized);
		}

		private static void SheetCategoryViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<SheetCategory, SheetCategoryView> e)
		{
			// Skipped when the initialization only spreads from a naming container, so a read-only
			// state set for this view is not recomputed.
			if(e.Trigger == EntityInstancePropertyInitializedTrigger.NamingContainerPropagation)
			{
				return;
			}

			// IsCurrentDomain returns 0 for the current domain, so 0 means editable and any other
			// value means another domain.
			if(e.EntityView.IsCurrentDomain == 0)
			{
				e.EntityView.IsReadOnly = false;
			}
			else
			{
				// Categories from another domain are shown read-only, matching the Read right
				// given by CategoryOverrideRightType.
				e.EntityView.IsReadOnly = true;
			}
		}

		/// <summary>
		/// Checks the entity being updated rather than the stored one, so required fields are
		/// judged on the values being edited.
		/// </summary>
		private static void SheetCategoryViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<SheetCategory, SheetCategoryView> e)
		{
			// Violations are gathered in a separate result first, so the event's result only grows
			// when the rule actually finds one.
			BusinessResult businessResult = new BusinessResult();
			new SheetCategoryRule().CheckSheetCategoryRequiredFields(e.EntityView.UpdatingEntity, businessResult);
			// An empty result is not merged, which leaves the event's result unchanged when all
			// required fields are present.
			if(businessResult.HasViolations())
			{
				e.BusinessResult.Merge(businessResult);
			}
		}

	}
}
