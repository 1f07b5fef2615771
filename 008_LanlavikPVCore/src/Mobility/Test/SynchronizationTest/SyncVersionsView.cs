using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Mobility.Test.SynchronizationTest
{
  public class SyncVersionsView : EntityViewBase<Lanlavik.PV.Sync.SyncVersions>
  {
    #region EntityView definition
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView> SyncVersionsViewInstance =
      new EntityInstanceProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView>();

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>> LastClientSyncVersionProperty =
      new EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>>("LastClientSyncVersion");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<long> LastClientSyncVersion
    {
      get
      {
        return this.GetValue<System.Nullable<long>>(
          LastClientSyncVersionProperty);
      }
      set
      {
        this.SetValue<System.Nullable<long>>(
          LastClientSyncVersionProperty,
          value);
      }
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>> LastServerSyncVersionProperty =
      new EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>>("LastServerSyncVersion");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<long> LastServerSyncVersion
    {
      get
      {
        return this.GetValue<System.Nullable<long>>(
          LastServerSyncVersionProperty);
      }
      set
      {
        this.SetValue<System.Nullable<long>>(
          LastServerSyncVersionProperty,
          value);
      }
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<System.Guid>> FarmGroupIdProperty =
      new EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<System.Guid>>("FarmGroupId");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<System.Guid> FarmGroupId
    {
      get
      {
        return this.GetValue<System.Nullable<System.Guid>>(
          FarmGroupIdProperty);
      }
      set
      {
        this.SetValue<System.Nullable<System.Guid>>(
          FarmGroupIdProperty,
          value);
      }
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>> EndServerSyncVersionProperty =
      new EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>>("EndServerSyncVersion");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<long> EndServerSyncVersion
    {
      get
      {
        return this.GetValue<System.Nullable<long>>(
          EndServerSyncVersionProperty);
      }
      set
      {
        this.SetValue<System.Nullable<long>>(
          EndServerSyncVersionProperty,
          value);
      }
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>> EndClientSyncVersionProperty =
      new EntityValueProperty<Lanlavik.PV.Sync.SyncVersions, SyncVersionsView, System.Nullable<long>>("EndClientSyncVersion");

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<long> EndClientSyncVersion
    {
      get
      {
        return this.GetValue<System.Nullable<long>>(
          EndClientSyncVersionProperty);
      }
      set
      {
        this.SetValue<System.Nullable<long>>(
          EndClientSyncVersionProperty,
          value);
      }
    }
    #endregion

    public SyncVersionsView()
      : base()
    {
    }
  }
}
