namespace Lanlavik.PV.Core.Import.WizardImport
{
    #region usings
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    using System;
    using System.CodeDom.Compiler;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.PV.Common.Right.InstanceRight;
    using Lanlavik.PV.Core.Right.InstanceRight;
    #endregion

	/// <summary>
	/// Generated class for IEParametersBase entity.
	/// A business entity of the application.
	/// A configuration is used for import and export.
	/// </summary>
	/// <typeparam name="T">Entity type.</typeparam>
	public class IEParametersBaseView<T> : EntityViewBase<T> where T : IEParametersBase
	{
		/// <summary>
		/// Accessor to the instance target field of View on Entity.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<T, IEParametersBaseView<T>> IEParametersBaseViewInstance = new EntityInstanceProperty<T, IEParametersBaseView<T>>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return base.GetValue<System.Guid>(IEParametersBaseView<T>.IdProperty);
			}
			set
			{
				base.SetValue<System.Guid>(IEParametersBaseView<T>.IdProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>Id</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Guid> IdProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Guid>("Id");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				return base.GetValue<string>(IEParametersBaseView<T>.NameProperty);
			}
			set
			{
				base.SetValue<string>(IEParametersBaseView<T>.NameProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>Name</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, string> NameProperty = new EntityValueProperty<T, IEParametersBaseView<T>, string>("Name");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IEConverterView IEConverter
		{
			get
			{
				return base.GetValue<IEConverterView>(IEParametersBaseView<T>.IEConverterProperty);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IEConverter</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<T, IEParametersBaseView<T>, IEConverter, IEConverterView> IEConverterProperty = new EntityReferenceProperty<T, IEParametersBaseView<T>, IEConverter, IEConverterView>("IEConverter");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IEFormatTxtCsvV1View IEFormat
		{
			get
			{
				return base.GetValue<IEFormatTxtCsvV1View>(IEParametersBaseView<T>.IEFormatProperty);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IEFormat</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<T, IEParametersBaseView<T>, IEFormatTxtCsvV1, IEFormatTxtCsvV1View> IEFormatProperty = new EntityReferenceProperty<T, IEParametersBaseView<T>, IEFormatTxtCsvV1, IEFormatTxtCsvV1View>("IEFormat");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string IEFormatNameResourceId
		{
			get
			{
				return base.GetValue<string>(IEParametersBaseView<T>.IEFormatNameResourceIdProperty);
			}
			set
			{
				base.SetValue<string>(IEParametersBaseView<T>.IEFormatNameResourceIdProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IEFormatNameResourceId</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, string> IEFormatNameResourceIdProperty = new EntityValueProperty<T, IEParametersBaseView<T>, string>("IEFormatNameResourceId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string IEFormatExtension
		{
			get
			{
				return base.GetValue<string>(IEParametersBaseView<T>.IEFormatExtensionProperty);
			}
			set
			{
				base.SetValue<string>(IEParametersBaseView<T>.IEFormatExtensionProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IEFormatExtension</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, string> IEFormatExtensionProperty = new EntityValueProperty<T, IEParametersBaseView<T>, string>("IEFormatExtension");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IESettingsView IESettings
		{
			get
			{
				return base.GetValue<IESettingsView>(IEParametersBaseView<T>.IESettingsProperty);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IESettings</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<T, IEParametersBaseView<T>, IESettings, IESettingsView> IESettingsProperty = new EntityReferenceProperty<T, IEParametersBaseView<T>, IESettings, IESettingsView>("IESettings");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> FormatId
		{
			get
			{
				return base.GetValue<System.Nullable<int>>(IEParametersBaseView<T>.FormatIdProperty);
			}
			set
			{
				base.SetValue<System.Nullable<int>>(IEParametersBaseView<T>.FormatIdProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>FormatId</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<int>> FormatIdProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<int>>("FormatId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> CategoryId
		{
			get
			{
				return base.GetValue<System.Nullable<int>>(IEParametersBaseView<T>.CategoryIdProperty);
			}
			set
			{
				base.SetValue<System.Nullable<int>>(IEParametersBaseView<T>.CategoryIdProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>CategoryId</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<int>> CategoryIdProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<int>>("CategoryId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Comment
		{
			get
			{
				return base.GetValue<string>(IEParametersBaseView<T>.CommentProperty);
			}
			set
			{
				base.SetValue<string>(IEParametersBaseView<T>.CommentProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>Comment</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, string> CommentProperty = new EntityValueProperty<T, IEParametersBaseView<T>, string>("Comment");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsAutoLaunch
		{
			get
			{
				return base.GetValue<System.Nullable<bool>>(IEParametersBaseView<T>.IsAutoLaunchProperty);
			}
			set
			{
				base.SetValue<System.Nullable<bool>>(IEParametersBaseView<T>.IsAutoLaunchProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IsAutoLaunch</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<bool>> IsAutoLaunchProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<bool>>("IsAutoLaunch");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsSpecific
		{
			get
			{
				return base.GetValue<System.Nullable<bool>>(IEParametersBaseView<T>.IsSpecificProperty);
			}
			set
			{
				base.SetValue<System.Nullable<bool>>(IEParametersBaseView<T>.IsSpecificProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IsSpecific</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<bool>> IsSpecificProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<bool>>("IsSpecific");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<RoleInstanceRightView> RoleInstanceRights
		{
			get
			{
				return base.GetValue<ListView<RoleInstanceRightView>>(IEParametersBaseView<T>.RoleInstanceRightsProperty);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>RoleInstanceRights</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<T, IEParametersBaseView<T>, RoleInstanceRight, RoleInstanceRightView> RoleInstanceRightsProperty = new EntityListProperty<T, IEParametersBaseView<T>, RoleInstanceRight, RoleInstanceRightView>("RoleInstanceRights");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.DateTime> ScheduleTaskSettingHour
		{
			get
			{
				return base.GetValue<System.Nullable<System.DateTime>>(IEParametersBaseView<T>.ScheduleTaskSettingHourProperty);
			}
			set
			{
				base.SetValue<System.Nullable<System.DateTime>>(IEParametersBaseView<T>.ScheduleTaskSettingHourProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>ScheduleTaskSettingHour</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<System.DateTime>> ScheduleTaskSettingHourProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<System.DateTime>>("ScheduleTaskSettingHour");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> ComputedRightId
		{
			get
			{
				return base.GetValue<System.Nullable<int>>(IEParametersBaseView<T>.ComputedRightIdProperty);
			}
			set
			{
				base.SetValue<System.Nullable<int>>(IEParametersBaseView<T>.ComputedRightIdProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>ComputedRightId</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<int>> ComputedRightIdProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<int>>("ComputedRightId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsSchedulable
		{
			get
			{
				return base.GetValue<System.Nullable<bool>>(IEParametersBaseView<T>.IsSchedulableProperty);
			}
			set
			{
				base.SetValue<System.Nullable<bool>>(IEParametersBaseView<T>.IsSchedulableProperty, value);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>IsSchedulable</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<bool>> IsSchedulableProperty = new EntityValueProperty<T, IEParametersBaseView<T>, System.Nullable<bool>>("IsSchedulable");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<TaskPVLogView> TaskPVLogs
		{
			get
			{
				return base.GetValue<ListView<TaskPVLogView>>(IEParametersBaseView<T>.TaskPVLogsProperty);
			}
		}

		/// <summary>
		/// A structure defining methods to access the target member <c>TaskPVLogs</c>.
		/// </summary> 
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<T, IEParametersBaseView<T>, TaskPVLog, TaskPVLogView> TaskPVLogsProperty = new EntityListProperty<T, IEParametersBaseView<T>, TaskPVLog, TaskPVLogView>("TaskPVLogs");
	}
}
