using System;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.Sheet.SheetManager
{
	using Map = global::Lanlavik.PV.Common.Map.Map;

	/// <summary>
	/// Represents an editable view of an entity.
	/// </summary>
	/// <remarks>
	/// This type is derived from <see cref="EntityView{IEntity}"/> type and normalizes it for type <see cref="Map"/>.
	/// <para>
	/// This code has been generated on [2025-09-02 12:30:02Z].
	/// Do not edit directly the code below.
	/// To make changes, please edit <see cref="MapView.xeml"/> or create a new <c>partial class</c>.
	/// </para></remarks>
	public class MapView : EntityViewBase<Map>
	{
		/// <summary>
		/// Provides metadata allowing to get an instance of <see cref="MapView"/> in the current <i>application context</i>.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Map, MapView> MapViewInstance = new EntityInstanceProperty<Map, MapView>();

		/// <summary>
		/// Represents the instance of <see cref="PropertyDescriptor"/> for view property <c>Id</c>.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Map, MapView, Nullable<Int32>> IdProperty = new EntityValueProperty<Map, MapView, Nullable<Int32>>("Id");
		
		/// <summary>
		/// Gets or sets the value of the public view property <c>Id</c>.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> Id
		{
			get
			{
				return GetValue<Nullable<Int32>>(IdProperty);
			}
			set
			{
				SetValue<Nullable<Int32>>(IdProperty, value);
			}
		}

		/// <summary>
		/// Represents the instance of <see cref="PropertyDescriptor"/> for view property <c>Name</c>.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Map, MapView, String> NameProperty = new EntityValueProperty<Map, MapView, String>("Name");
		
		/// <summary>
		/// Gets or sets the value of the public view property <c>Name</c>.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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
		/// Represents the instance of <see cref="PropertyDescriptor"/> for view property <c>MapCategories</c>.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Map, MapView, MapCategory, MapCategoryView> MapCategoriesProperty = new EntityListProperty<Map, MapView, MapCategory, MapCategoryView>("MapCategories");
		
		/// <summary>
		/// Gets the value of the public view property <c>MapCategories</c>.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<MapCategoryView> MapCategories
		{
			get
			{
				return GetValue<ListView<MapCategoryView>>(MapCategoriesProperty);
			}
		}


	}
}
