using Lanlavik.PV.Common.Mobility;
using Lanlavik.Windows.Data;
using System;
using System.CodeDom.Compiler;
namespace Lanlavik.PV.Core.Mobility
{
#line default
#line hidden

	/// <summary>
	/// Defines the representation class for view instances of type 'SyncDeviceHistory'.
	/// </summary>
	public class SyncDeviceHistoryView : global::Lanlavik.Windows.Data.EntityViewBase<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory>
	{
		/// <summary>
		/// Identifies the <see cref="DataIn"/>
		/// property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string> DataInProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string>("DataIn");

		/// <summary>
		/// Gets or sets the <see cref="DataIn"/> property value.
		/// </summary>
		public string DataIn
		{
			// DataIn is a view-only value declared with ViewValueProperty, unlike the entity
			// mappings below, which are declared with EntityValueProperty.
			get { return base.GetValue(DataInProperty); }
			set { base.SetValue(DataInProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="DataOut"/>
		/// property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string> DataOutProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string>("DataOut");

		/// <summary>
		/// Gets or sets the <see cref="DataOut"/> property value.
		/// </summary>
		public string DataOut
		{
			// DataOut is a view-only value like DataIn. It is not one of the entity value mappings
			// below.
			get { return base.GetValue(DataOutProperty); }
			set { base.SetValue(DataOutProperty, value); }
		}

		/// <summary>
		/// The name of the icon resource that stands for SyncState. It is computed on each read and
		/// has no backing property, so nothing here raises a change notice when SyncState changes.
		/// </summary>
		public string SyncStateImageId
		{
			get
			{
				// SyncState is a nullable int, so a null value matches no case and falls through
				// to the empty string below, just like any number outside 1 to 5.
				switch (SyncState)
				{
					// The numbers here have to stay in step with the switch in CurrentStatusLabel,
					// so that each icon sits beside the label for the same state. According to
					// that switch, 1 is Error, 2 is Finished, 3 is Warning, 4 is Waiting and 5 is
					// Running.
					case 1:
						return "IconeAnnuler";
					case 2:
						return "IconeValiderVert";
					case 3:
						return "IconeAvertissement";
					case 4:
						return "IconeSecondeAlerte";
					case 5:
						return "IconePremiereAlerte";
				}
				// An empty id is returned for a null or unknown state, so the view can show no
				// icon instead of failing.
				return string.Empty;
			}
		}

		/// <summary>
		/// The localised text for SyncState. It is computed on each read from the same state
		/// numbers as SyncStateImageId.
		/// </summary>
		public string CurrentStatusLabel
		{
			get
			{
				// The case numbers match those in SyncStateImageId, and each one picks a resource
				// key under Core.Mobility.SyncDeviceHistoryInfoForm.
				switch (SyncState)
				{
					case 1:
						// The label is read from the application resources on every get, so it
						// follows the current UI language and is never cached on the view.
						return global::Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.Error");
					case 2:
						return global::Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.Finished");
					case 3:
						return global::Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.Warning");
					case 4:
						return global::Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.Waiting");
					case 5:
						return global::Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.SyncDeviceHistoryInfoForm.Running");
				}
				// A null state or an unknown number gives an empty label, the same as the icon id.
				return "";
			}
		}

		/// <summary>
		/// The start date of the synchronisation, formatted as display text.
		/// </summary>
		public string UserReadableSyncDate
		{
			get
			{
				// SyncDate must hold a value here, because reading Value on an empty
				// Nullable<DateTime> throws InvalidOperationException instead of yielding an empty
				// string. The text uses the current culture: a short date, one space, then the
				// long time, which keeps seconds. For 14 March at 09:05:07 under a French culture
				// the result is "14/03/2024 09:05:07".
				return SyncDate.Value.ToShortDateString() + " " + SyncDate.Value.ToLongTimeString();
			}
		}

		/// <summary>
		/// The end date of the synchronisation, formatted as display text. It reads EndingDate, not
		/// EndingTime.
		/// </summary>
		public string UserReadableSyncEndingDate
		{
			get
			{
				// Unlike SyncDate above, EndingDate may be empty. A record whose synchronisation
				// has not ended yet may have no ending date, and then an empty string is returned.
				// The format is identical to UserReadableSyncDate, so both columns line up when
				// shown side by side.
				if (!EndingDate.HasValue)
					return string.Empty;
				return EndingDate.Value.ToShortDateString() + " " + EndingDate.Value.ToLongTimeString();
			}
		}
		/// <summary>
		/// Reports whether a file of the given format exists for the given direction, using the
		/// four nullable file flags. Any format other than XML or JSON, or any direction other than
		/// In or Out, falls through and returns false. HasOriginFileIn is never consulted here.
		/// </summary>
		public bool HasSyncData(SyncFileKind syncFileKind, SyncMobilityDirection syncMobilityDirection)
		{
			// Starts as false so that every combination the branches below do not match returns
			// false.
			bool hasSyncData = false;
			if (syncFileKind == SyncFileKind.XML)
			{
				// The comparison with true turns a null flag into false. A record whose file flags
				// were never set therefore reports that it has no data rather than throwing.
				if (syncMobilityDirection == SyncMobilityDirection.In)
					hasSyncData = HasXMLFileIn == true;
				else if (syncMobilityDirection == SyncMobilityDirection.Out)
					hasSyncData = HasXMLFileOut == true;
			}
			else if (syncFileKind == SyncFileKind.JSON)
			{
				// JSON follows the same rule as XML: a null flag counts as false.
				if (syncMobilityDirection == SyncMobilityDirection.In)
					hasSyncData = HasJSONFileIn == true;
				else if (syncMobilityDirection == SyncMobilityDirection.Out)
					hasSyncData = HasJSONFileOut == true;
			}
			// Only a flag that is explicitly true gives true. Both false and null give false.
			return hasSyncData;
		}

		/// <summary>
		/// Identifies the <see cref="SyncDeviceHistoryViewInstance"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView> SyncDeviceHistoryViewInstance =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView>();
#line default
#line hidden

		#region Entity views argument properties

		#region Entity value mappings

		/// <summary>
		/// Identifies the <see cref="Id"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Guid> IdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Guid>("Id");

		/// <summary>
		/// Gets or sets the Id property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid Id
		{
			get { return base.GetValue(IdProperty); }
			set { base.SetValue(IdProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="ThirdId"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Guid> ThirdIdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Guid>("ThirdId");

		/// <summary>
		/// Gets or sets the ThirdId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid ThirdId
		{
			get { return base.GetValue(ThirdIdProperty); }
			set { base.SetValue(ThirdIdProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="FolderId"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Guid> FolderIdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Guid>("FolderId");

		/// <summary>
		/// Gets or sets the FolderId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid FolderId
		{
			get { return base.GetValue(FolderIdProperty); }
			set { base.SetValue(FolderIdProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="TaskPVLogId"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>> TaskPVLogIdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>>("TaskPVLogId");

		/// <summary>
		/// Gets or sets the TaskPVLogId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Guid> TaskPVLogId
		{
			get { return base.GetValue(TaskPVLogIdProperty); }
			set { base.SetValue(TaskPVLogIdProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="TaskPVInstanceId"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>> TaskPVInstanceIdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>>("TaskPVInstanceId");

		/// <summary>
		/// Gets or sets the TaskPVInstanceId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Guid> TaskPVInstanceId
		{
			get { return base.GetValue(TaskPVInstanceIdProperty); }
			set { base.SetValue(TaskPVInstanceIdProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="SyncDate"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.DateTime>> SyncDateProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.DateTime>>("SyncDate");

		/// <summary>
		/// Gets or sets the SyncDate property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.DateTime> SyncDate
		{
			// This value can be null, but UserReadableSyncDate reads it through Value and so
			// requires it to be set.
			get { return base.GetValue(SyncDateProperty); }
			set { base.SetValue(SyncDateProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="DeviceName"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string> DeviceNameProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string>("DeviceName");

		/// <summary>
		/// Gets or sets the DeviceName property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string DeviceName
		{
			get { return base.GetValue(DeviceNameProperty); }
			set { base.SetValue(DeviceNameProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="EndingDate"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.DateTime>> EndingDateProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.DateTime>>("EndingDate");

		/// <summary>
		/// Gets or sets the EndingDate property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.DateTime> EndingDate
		{
			// This value can be null, and UserReadableSyncEndingDate then gives an empty string.
			get { return base.GetValue(EndingDateProperty); }
			set { base.SetValue(EndingDateProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="SyncState"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<int>> SyncStateProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<int>>("SyncState");

		/// <summary>
		/// Gets or sets the SyncState property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> SyncState
		{
			// This is the number that the icon and label switches read. Only the values 1 to 5
			// have an icon and a label.
			get { return base.GetValue(SyncStateProperty); }
			set { base.SetValue(SyncStateProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="HasJSONFileIn"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>> HasJSONFileInProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>>("HasJSONFileIn");

		/// <summary>
		/// Gets or sets the HasJSONFileIn property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> HasJSONFileIn
		{
			// HasSyncData reads this flag for JSON with the In direction. A null value counts as
			// false there.
			get { return base.GetValue(HasJSONFileInProperty); }
			set { base.SetValue(HasJSONFileInProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="HasJSONFileOut"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>> HasJSONFileOutProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>>("HasJSONFileOut");

		/// <summary>
		/// Gets or sets the HasJSONFileOut property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> HasJSONFileOut
		{
			// HasSyncData reads this flag for JSON with the Out direction. A null value counts as
			// false there.
			get { return base.GetValue(HasJSONFileOutProperty); }
			set { base.SetValue(HasJSONFileOutProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="HasXMLFileIn"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>> HasXMLFileInProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>>("HasXMLFileIn");

		/// <summary>
		/// Gets or sets the HasXMLFileIn property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> HasXMLFileIn
		{
			// HasSyncData reads this flag for XML with the In direction. A null value counts as
			// false there.
			get { return base.GetValue(HasXMLFileInProperty); }
			set { base.SetValue(HasXMLFileInProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="HasXMLFileOut"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>> HasXMLFileOutProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>>("HasXMLFileOut");

		/// <summary>
		/// Gets or sets the HasXMLFileOut property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> HasXMLFileOut
		{
			// HasSyncData reads this flag for XML with the Out direction. A null value counts as
			// false there.
			get { return base.GetValue(HasXMLFileOutProperty); }
			set { base.SetValue(HasXMLFileOutProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="HasOriginFileIn"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>> HasOriginFileInProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<bool>>("HasOriginFileIn");

		/// <summary>
		/// Gets or sets the HasOriginFileIn property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<bool> HasOriginFileIn
		{
			// HasSyncData never reads this flag, so it plays no part in the result of that method.
			get { return base.GetValue(HasOriginFileInProperty); }
			set { base.SetValue(HasOriginFileInProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="CurrentStatusId"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<int>> CurrentStatusIdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<int>>("CurrentStatusId");

		/// <summary>
		/// Gets or sets the CurrentStatusId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> CurrentStatusId
		{
			// This value is separate from SyncState. The status label and the icon are both
			// derived from SyncState, not from this value.
			get { return base.GetValue(CurrentStatusIdProperty); }
			set { base.SetValue(CurrentStatusIdProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="DeviceSyncKind"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::Lanlavik.PV.Common.Mobility.DeviceSyncKind> DeviceSyncKindProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::Lanlavik.PV.Common.Mobility.DeviceSyncKind>("DeviceSyncKind");

		/// <summary>
		/// Gets or sets the DeviceSyncKind property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::Lanlavik.PV.Common.Mobility.DeviceSyncKind DeviceSyncKind
		{
			get { return base.GetValue(DeviceSyncKindProperty); }
			set { base.SetValue(DeviceSyncKindProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="CurrentSyncLabel"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string> CurrentSyncLabelProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, string>("CurrentSyncLabel");

		/// <summary>
		/// Gets or sets the CurrentSyncLabel property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CurrentSyncLabel
		{
			get { return base.GetValue(CurrentSyncLabelProperty); }
			set { base.SetValue(CurrentSyncLabelProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="CurrentSyncStatePercent"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<int>> CurrentSyncStatePercentProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<int>>("CurrentSyncStatePercent");

		/// <summary>
		/// Gets or sets the CurrentSyncStatePercent property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<int> CurrentSyncStatePercent
		{
			get { return base.GetValue(CurrentSyncStatePercentProperty); }
			set { base.SetValue(CurrentSyncStatePercentProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="EndingTime"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.DateTime>> EndingTimeProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.DateTime>>("EndingTime");

		/// <summary>
		/// Gets or sets the EndingTime property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.DateTime> EndingTime
		{
			get { return base.GetValue(EndingTimeProperty); }
			set { base.SetValue(EndingTimeProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="ContextId"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>> ContextIdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>>("ContextId");

		/// <summary>
		/// Gets or sets the ContextId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Guid> ContextId
		{
			get { return base.GetValue(ContextIdProperty); }
			set { base.SetValue(ContextIdProperty, value); }
		}
#line default
#line hidden

		/// <summary>
		/// Identifies the <see cref="OriginId"/> property of the <see cref="SyncDeviceHistoryView"/> type.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>> OriginIdProperty =
			new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Mobility.SyncDeviceHistory, global::Lanlavik.PV.Core.Mobility.SyncDeviceHistoryView, global::System.Nullable<global::System.Guid>>("OriginId");

		/// <summary>
		/// Gets or sets the OriginId property value.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Nullable<global::System.Guid> OriginId
		{
			get { return base.GetValue(OriginIdProperty); }
			set { base.SetValue(OriginIdProperty, value); }
		}
#line default
#line hidden
		#endregion

		#endregion

	}
}
