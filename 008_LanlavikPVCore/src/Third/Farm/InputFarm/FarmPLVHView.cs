using System;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	/// <summary>
	/// Class FarmPLVHView.
	/// </summary>
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public class FarmPLVHView : EntityViewBase<FarmPLVH>
	{
		#region Generated Properties

		#region EntityInstance

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmPLVH, FarmPLVHView> FarmPLVHViewInstance = new EntityInstanceProperty<FarmPLVH, FarmPLVHView>();

		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPLVH, FarmPLVHView, Nullable<Int32>> RegionKindIdProperty = new EntityValueProperty<FarmPLVH, FarmPLVHView, Nullable<Int32>>("RegionKindId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> RegionKindId
		{
			get { return GetValue<Nullable<Int32>>(RegionKindIdProperty); }
			set { SetValue<Nullable<Int32>>(RegionKindIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPLVH, FarmPLVHView, Nullable<Int32>> CommunityIdProperty = new EntityValueProperty<FarmPLVH, FarmPLVHView, Nullable<Int32>>("CommunityId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> CommunityId
		{
			get { return GetValue<Nullable<Int32>>(CommunityIdProperty); }
			set { SetValue<Nullable<Int32>>(CommunityIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPLVH, FarmPLVHView, Nullable<Int32>> FarmModeIdProperty = new EntityValueProperty<FarmPLVH, FarmPLVHView, Nullable<Int32>>("FarmModeId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Int32> FarmModeId
		{
			get { return GetValue<Nullable<Int32>>(FarmModeIdProperty); }
			set { SetValue<Nullable<Int32>>(FarmModeIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmPLVH, FarmPLVHView, string> CommentProperty = new EntityValueProperty<FarmPLVH, FarmPLVHView, string>("Comment");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Comment
		{
			get { return GetValue<string>(CommentProperty); }
			set { SetValue<string>(CommentProperty, value); }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor of FarmPLVHView.
		/// </summary>
		public FarmPLVHView()
		{

		}
		#endregion

		#endregion
	}
}
