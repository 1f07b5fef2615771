using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.BusinessFilter
{
	/// <summary>
	/// type view pour l'entite FilterBase, 
	/// classe de base pour les filtre metier
	/// </summary>
	/// <typeparam name="T"> Type de l'entité </typeparam>
	public class FilterBaseView<T> : EntityViewBase<T>
	  where T : Lanlavik.PV.Common.BusinessFilter.FilterBase
	{
	  #region Public properties accessors

		#region Instance
		/// <summary>
		/// Ensemble de(s) propriété(s) abstraites d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityInstanceProperty<T, FilterBaseView<T>> FilterBaseViewInstance = new EntityInstanceProperty<T, FilterBaseView<T>>();
		#endregion

		#region Reference
		/// <summary>
		/// Accesseur sur la propriété DefaultFilterSettings de type DefaultFilterSettings
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView> DefaultFilterSettingsProperty = new EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Settings.DefaultFilterSettings, DefaultFilterSettingsView>("DefaultFilterSettings");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public DefaultFilterSettingsView DefaultFilterSettings
		{
		  get { return GetValue<DefaultFilterSettingsView>(DefaultFilterSettingsProperty); }
		}
		#endregion

		#region Reference
		/// <summary>
		/// Accesseur sur la propriété MapFilter de type MapFilter
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.BusinessFilter.MapFilter, MapFilterView> MapFilterProperty = new EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.BusinessFilter.MapFilter, MapFilterView>("MapFilter");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public MapFilterView MapFilter
		{
		  get { return GetValue<MapFilterView>(MapFilterProperty); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété FilterInfoLevels de type Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels> FilterInfoLevelsProperty = new EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels>("FilterInfoLevels");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels FilterInfoLevels
		{
		  get { return GetValue<Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels>(FilterInfoLevelsProperty); }
			set { SetValue<Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels>(FilterInfoLevelsProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété RespectThreshold de type bool?
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, bool?> RespectThresholdProperty = new EntityValueProperty<T, FilterBaseView<T>, bool?>("RespectThreshold");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public bool? RespectThreshold
		{
		  get { return GetValue<bool?>(RespectThresholdProperty); }
			set { SetValue<bool?>(RespectThresholdProperty, value); }
		}
		#endregion

		#region Reference
		/// <summary>
		/// Accesseur sur la propriété SyncFilter de type SyncFilter
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.BusinessFilter.SyncFilter, SyncFilterView> SyncFilterProperty = new EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.BusinessFilter.SyncFilter, SyncFilterView>("SyncFilter");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public SyncFilterView SyncFilter
		{
		  get { return GetValue<SyncFilterView>(SyncFilterProperty); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété LastLoadedId de type Guid
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, Guid> LastLoadedIdProperty = new EntityValueProperty<T, FilterBaseView<T>, Guid>("LastLoadedId");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Guid LastLoadedId
		{
		  get { return GetValue<Guid>(LastLoadedIdProperty); }
			set { SetValue<Guid>(LastLoadedIdProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété UnitConversionMode de type Lanlavik.PV.Common.List.Unit.UnitConversionMode
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.List.Unit.UnitConversionMode> UnitConversionModeProperty = new EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.List.Unit.UnitConversionMode>("UnitConversionMode");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Lanlavik.PV.Common.List.Unit.UnitConversionMode UnitConversionMode
		{
		  get { return GetValue<Lanlavik.PV.Common.List.Unit.UnitConversionMode>(UnitConversionModeProperty); }
			set { SetValue<Lanlavik.PV.Common.List.Unit.UnitConversionMode>(UnitConversionModeProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété ApplyRights de type bool?
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, bool?> ApplyRightsProperty = new EntityValueProperty<T, FilterBaseView<T>, bool?>("ApplyRights");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public bool? ApplyRights
		{
		  get { return GetValue<bool?>(ApplyRightsProperty); }
			set { SetValue<bool?>(ApplyRightsProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété OnlyLoadUsed de type bool?
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, bool?> OnlyLoadUsedProperty = new EntityValueProperty<T, FilterBaseView<T>, bool?>("OnlyLoadUsed");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public bool? OnlyLoadUsed
		{
		  get { return GetValue<bool?>(OnlyLoadUsedProperty); }
			set { SetValue<bool?>(OnlyLoadUsedProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété LoadingLevel de type Lanlavik.PV.Common.LoadingLevel
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.LoadingLevel> LoadingLevelProperty = new EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.LoadingLevel>("LoadingLevel");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Lanlavik.PV.Common.LoadingLevel LoadingLevel
		{
		  get { return GetValue<Lanlavik.PV.Common.LoadingLevel>(LoadingLevelProperty); }
			set { SetValue<Lanlavik.PV.Common.LoadingLevel>(LoadingLevelProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété MergeLevel de type Lanlavik.PV.Common.Third.MergeFarmGroup.MergeLevel
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Third.MergeFarmGroup.MergeLevel> MergeLevelProperty = new EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Third.MergeFarmGroup.MergeLevel>("MergeLevel");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Lanlavik.PV.Common.Third.MergeFarmGroup.MergeLevel MergeLevel
		{
		  get { return GetValue<Lanlavik.PV.Common.Third.MergeFarmGroup.MergeLevel>(MergeLevelProperty); }
			set { SetValue<Lanlavik.PV.Common.Third.MergeFarmGroup.MergeLevel>(MergeLevelProperty, value); }
		}
		#endregion

		#region List Guid
		/// <summary>
		/// Accesseur sur la propriété Ids de type Guid
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<T, FilterBaseView<T>, Guid> IdsProperty = new EntityListPrimitiveProperty<T, FilterBaseView<T>, Guid>("Ids");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public IList<Guid> Ids
		{
		  get { return GetValue<IList<Guid>>(IdsProperty); }
			set { SetValue<IList<Guid>>(IdsProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété DataKinds de type Lanlavik.PV.Common.DataKinds
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.DataKinds> DataKindsProperty = new EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.DataKinds>("DataKinds");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Lanlavik.PV.Common.DataKinds DataKinds
		{
		  get { return GetValue<Lanlavik.PV.Common.DataKinds>(DataKindsProperty); }
			set { SetValue<Lanlavik.PV.Common.DataKinds>(DataKindsProperty, value); }
		}
		#endregion

		#region Reference
		/// <summary>
		/// Accesseur sur la propriété InputThreshold de type Threshold
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Threshold.Threshold, Lanlavik.PV.Common.Threshold.ThresholdView> InputThresholdProperty = new EntityReferenceProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Threshold.Threshold, Lanlavik.PV.Common.Threshold.ThresholdView>("InputThreshold");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Lanlavik.PV.Common.Threshold.ThresholdView InputThreshold
		{
		  get { return GetValue<Lanlavik.PV.Common.Threshold.ThresholdView>(InputThresholdProperty); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété LoadingType de type Lanlavik.PV.Common.Loader.LoadingType
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Loader.LoadingType> LoadingTypeProperty = new EntityValueProperty<T, FilterBaseView<T>, Lanlavik.PV.Common.Loader.LoadingType>("LoadingType");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Lanlavik.PV.Common.Loader.LoadingType LoadingType
		{
		  get { return GetValue<Lanlavik.PV.Common.Loader.LoadingType>(LoadingTypeProperty); }
			set { SetValue<Lanlavik.PV.Common.Loader.LoadingType>(LoadingTypeProperty, value); }
		}
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété LastInternalId de type int?
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, FilterBaseView<T>, int?> LastInternalIdProperty = new EntityValueProperty<T, FilterBaseView<T>, int?>("LastInternalId");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public int? LastInternalId
		{
		  get { return GetValue<int?>(LastInternalIdProperty); }
			set { SetValue<int?>(LastInternalIdProperty, value); }
		}
		#endregion

	  #endregion
	}

}
