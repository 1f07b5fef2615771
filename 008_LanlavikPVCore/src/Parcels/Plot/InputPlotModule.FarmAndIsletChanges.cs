/*
 * The partial InputPlotModule here sets which override controls the plot input form shows and
 * which rights they get, and it reacts when a plot's farm, block number or islet is edited. The
 * static visibility properties look only at function rights in FunctionManager. The instance
 * properties also check whether the current item is a trace, and their DependOn attributes name
 * the paths that make them re-evaluate. A farm edit goes first through a Changing handler, which
 * can reject or cancel it, and then through a Changed handler, which resets islet, analysis and
 * cadastral data and prunes company-bound specifications. An islet edit moves plot surface between
 * islets and refreshes the PAC fields.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace Lanlavik.PV.Core.Parcels.Plot
{
  public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo
  {
    /// <summary>
    /// Visible when any one of functions 24, 237, 243, 183 or 238 has a right type other than None,
    /// and collapsed only when all five are None.
    /// </summary>
    public static Visibility IsletLabelOverrideVisibility
    {
      get
      {
        return !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "24") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "237") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "243") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "183") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "238") ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Uses the same test as IsletLabelOverrideVisibility but without function 24, so a right on 24
    /// alone shows the islet label override and not this one.
    /// </summary>
    public static Visibility ForeignIsletOverrideVisibility
    {
      get
      {
        return !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "237") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "243") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "183") || !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "238") ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Collapsed only when function 6 has right type None.
    /// </summary>
    public static Visibility SoilAnalysisOverrideVisibility
    {
      get
      {
        return FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "6") ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    /// <summary>
    /// Hidden for trace items, and re-evaluated when the current item's plot kind or the current
    /// position changes.
    /// </summary>
    [DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKind")]
    [DependOn("CurrentItems.CurrentPosition")]
    public Visibility SoilOverrideVisibility => !IsCurrentItemTrace ? Visibility.Visible : Visibility.Collapsed;

    [DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKind")]
    [DependOn("CurrentItems.CurrentPosition")]
    public Visibility PortugueseAnalyzesOverrideVisibility
    {
      get
      {
        // The right check comes first, so when function 238 is None the control stays collapsed
        // even for a non-trace item.
        if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "238"))
          return Visibility.Collapsed;
        return !IsCurrentItemTrace ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    [DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKind")]
    [DependOn("CurrentItems.CurrentPosition")]
    public Visibility OADOverrideVisibility => !IsCurrentItemTrace ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Enable requires four things: a non-trace item, an existing PlotCrop, function 241 set to
    /// Enable, and a Cultivated or Interculture plot kind. If function 241 is missing, the
    /// null-conditional gives a null RightType, which is not Enable, so the result is None.
    /// </summary>
    [DependOn("CurrentItems.CurrentPosition")]
    public RightType OADFertilizingRightType
    {
      get
      {
        if (IsCurrentItemTrace)
          return RightType.None;
        if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotCrop != null && FunctionManager.Instance.GetFunction("241")?.RightType == RightType.Enable && (CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.Cultivated || CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.Interculture))
          return RightType.Enable;
        return RightType.None;
      }
    }

    /// <summary>
    /// Foreign islet entries are limited to the same length as an islet code.
    /// </summary>
    public static int ForeignIsletMaxLength => IsletView.CodeMaxLength;

    /// <summary>
    /// When an islet is deleted, each plot in CurrentItems that refers to it gets its IsletId set
    /// to Guid.Empty through SetValueWithoutEdit. Nothing is changed while the islet module is
    /// merging.
    /// </summary>
    private void IsletViewInstance_Delete(
      object sender,
      EntityInstancePropertyBaseEventArgs<Lanlavik.PV.Common.Parcels.Islet.Islet, IsletView> e)
    {
      foreach (PlotView plotView in (IEnumerable<PlotView>) CurrentItems)
      {
        Guid? isletId = plotView.PlotDescription.IsletId;
        Guid id = e.EntityView.Id;
        // The HasValue test keeps a null IsletId from matching: GetValueOrDefault turns null into
        // Guid.Empty, which would equal a deleted id of Guid.Empty.
        if (isletId.GetValueOrDefault() == id && isletId.HasValue && (IsletModule == null || !IsletModule.IsMerging))
          plotView.PlotDescription.SetValueWithoutEdit<PlotDescriptionView, Guid?>(PlotDescriptionView.IsletIdProperty, System.Guid.Empty);
      }
    }

    /// <summary>
    /// Runs before a plot's farm changes and compares the current farm with the proposed farm
    /// through their lookup entities.
    /// </summary>
    private void FarmIdProperty_Changing(
      object sender,
      UpdatablePropertyChangingEventArgs<PlotDescription, PlotDescriptionView, Guid> e)
    {
      PlotView parentView = (PlotView) e.EntityView.ParentView;
      LookupFarm entity1 = LookupFarmDataProvider.GetEntity(e.CurrentValue);
      LookupFarm entity2 = LookupFarmDataProvider.GetEntity(e.ProposedValue);
      // When both farms are found and PlotRule.CheckFarmGroupChanged returns false, an existing
      // plot, or any plot during a merge, gets an error and keeps its farm. A new plot outside a
      // merge takes the change with no prompt.
      if (entity2 != null && entity1 != null && !PlotRule.CheckFarmGroupChanged(entity1.FarmGroupId, entity2.FarmGroupId))
      {
        if (!CurrentItems.CurrentItem.IsAdding || IsMerging)
        {
          e.BusinessResult.AddError<Guid>(() => ((InputPropertyDescriptorEventArgs<PlotDescription, PlotDescriptionView>) e).EntityView.FarmId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.Plot.Message.CannotChangePlotFarmGroup");
          return;
        }
      }
      else
      {
        Function function = FunctionManager.Instance.GetFunction("125");
        // Reached when either farm lookup is null or the group check returns true. With function
        // 125 enabled, an existing Cultivated plot asks for confirmation, and answering No cancels
        // the new value.
        if (function != null && function.RightType == RightType.Enable && (!parentView.IsAdding && parentView.PlotCrop.PVPlotKind == PVPlotKinds.Cultivated) && DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.ConfirmDeleteFertiActionInFarmChanging"), MessageBoxButton.YesNo) == MessageBoxResult.No)
          e.CancelValue = true;
      }
    }

    /// <summary>
    /// Runs after the farm changes. The resets inside the block happen only for a non-empty new
    /// farm, while ClearPlotSpecifications at the end runs even when the farm is cleared.
    /// </summary>
    private void FarmIdProperty_Changed(
      object sender,
      UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, Guid> e)
    {
      if (!GuidHelper.IsNullOrEmpty(e.CurrentValue))
      {
        // CityId is derived from the farm only when it is still empty, so a city already entered
        // is kept.
        if (string.IsNullOrEmpty(e.EntityView.CityId))
          e.EntityView.CityId = GetCityId(e.EntityView.FarmId, e.EntityView.CityId);
        e.EntityView.IsletId = null;
        // For Portuguese customers the soil, leaf and irrigation-water analysis links are also
        // cleared. The last two are cleared only when PlotPtAnalysis exists.
        if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Portugal)
        {
          e.EntityView.SoilAnalysisId = null;
          PlotView parentView = e.EntityView.ParentView as PlotView;
          if (parentView.PlotPtAnalysis != null)
          {
            parentView.PlotPtAnalysis.LeafAnalysisId = null;
            parentView.PlotPtAnalysis.IrrigationWaterAnalysisId = null;
          }
        }
        // Cadastral plots are loaded first so that SetValues has a collection to work on. They are
        // then replaced by an empty collection.
        if ((e.EntityView.ParentView as PlotView).PlotCadastralPlots == null)
          LoadPlotCadastralPlots(e.EntityView.ParentView as PlotView);
        (e.EntityView.ParentView as PlotView).PlotCadastralPlots.SetValues((object) new PlotCadastralPlotCollection(), false);
        CopyPlotData((PlotView) e.EntityView.ParentView, ((InputPropertyDescriptorBase) e.Property).Name, e.CurrentValue);
      }
      ClearPlotSpecifications(e.OldValue, e.CurrentValue, e.EntityView.ParentView as PlotView);
    }

    /// <summary>
    /// Returns at once when there was no previous farm, so the first farm assignment keeps every
    /// specification.
    /// </summary>
    private void ClearPlotSpecifications(
      Guid oldFarmId,
      Guid newFarmId,
      PlotView plotView)
    {
      if (GuidHelper.IsNullOrEmpty(oldFarmId))
        return;
      LookupFarm entity = LookupFarmDataProvider.GetEntity(oldFarmId);
      LookupFarm newEntity = LookupFarmDataProvider.GetEntity(newFarmId);
      // Specifications are kept when the new farm belongs to the same company as the old one. If
      // either farm's lookup returns null, or the companies differ, every specification whose
      // referenced specification has a company is removed. A company-less specification is kept
      // either way.
      if (entity != null && newEntity != null && !(entity.CompanyId != newEntity.CompanyId))
        return;
      // ToList takes a snapshot before any removal, so the loop does not change PlotSpecifications
      // while the Where query is still reading it.
      foreach (PlotSpecificationView specificationView in plotView.PlotSpecifications.Where<PlotSpecificationView>(item => !GuidHelper.IsNullOrEmpty(item.SpecificationId) && !GuidHelper.IsNullOrEmpty(LookupSpecificationDataProvider.GetEntity(item.SpecificationId).CompanyId)).ToList<PlotSpecificationView>())
        plotView.PlotSpecifications.Remove(specificationView);
    }

    /// <summary>
    /// A block number change is only forwarded to CopyPlotData with the property name and the new
    /// value.
    /// </summary>
    private void BlockNumberProperty_Changed(
      object sender,
      UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, string> e)
    {
      PlotView parentView = e.EntityView.ParentView as PlotView;
      CopyPlotData(parentView, ((InputPropertyDescriptorBase) e.Property).Name, e.CurrentValue);
    }

    /// <summary>
    /// Runs after the plot's islet changes. A lookup is made only for a non-null, non-empty id, so
    /// lookupIslet stays null when the islet is cleared.
    /// </summary>
    private void IsletIdProperty_Changed(
      object sender,
      UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, Guid?> e)
    {
      LookupIslet lookupIslet = null;
      PlotView parentView = e.EntityView.ParentView as PlotView;
      BusinessResult businessResult;
      if (e.CurrentValue.HasValue)
      {
        Guid? currentValue = e.CurrentValue;
        if (currentValue.Value != System.Guid.Empty)
          lookupIslet = this.GetLookupIslet(currentValue.Value);
      }
      if (lookupIslet != null && !string.IsNullOrEmpty(lookupIslet.CityId) && string.IsNullOrEmpty(e.EntityView.CityId))
        e.EntityView.CityId = lookupIslet.CityId;
      // For Cultivated plots the plot surface moves between islets. For example, a plot of 3
      // moving from islet A to islet B adds 3 to B and subtracts 3 from A, with PlotUnit and
      // IsletUnit passed along for each update.
      if (parentView.PlotCrop.PVPlotKind == PVPlotKinds.Cultivated)
      {
        if (!GuidHelper.IsNullOrEmpty(e.CurrentValue))
          this.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).UpdateIsletSurface(e.CurrentValue.Value, parentView.PlotSurfaces.Surface.Value, PlotUnit, IsletUnit);
        if (!GuidHelper.IsNullOrEmpty(e.OldValue))
          this.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).UpdateIsletSurface(e.OldValue.Value, -parentView.PlotSurfaces.Surface.Value, PlotUnit, IsletUnit);
      }
      CopyPlotData(parentView, ((InputPropertyDescriptorBase) e.Property).Name, e.CurrentValue);
      if (e.CurrentValue.HasValue && parentView.PlotPAC != null)
      {
        // Going back to the islet stored on the entity restores the saved PAC number. Choosing any
        // other islet generates a new number for it.
        if (GuidHelper.IsEqual(e.CurrentValue.Value, e.EntityView.Entity.IsletId))
        {
          parentView.PlotPAC.PACNumber = parentView.Entity.PlotPAC.PACNumber;
        }
        else
        {
          Guid? nullable = e.CurrentValue;
          parentView.GeneratePlotPACNumber(nullable.Value, null);
        }
      }
      if (parentView.PlotPAC != null)
      {
        // Any PAC-associated specification is cleared on every islet change, because it was tied
        // to the previous islet.
        Guid? associatedPlotSpecificationId = parentView.PlotPAC.PACAssociatedPlotSpecificationId;
        if (associatedPlotSpecificationId.HasValue)
          parentView.PlotPAC.PACAssociatedPlotSpecificationId = null;
        if (lookupIslet != null)
        {
          // The islet's city is read with the Client data kind. If that succeeds and its level-2
          // region code is a mandatory reimplantation department, MandatoryReimplantation is set
          // to false.
          LocationDataProvider locationDataProvider = this.LocationDataProvider;
          LocationFilter locationFilter1 = new LocationFilter();
          locationFilter1.CityId = lookupIslet.CityId;
          LocationPVFilter locationPvFilter = new LocationPVFilter();
          locationPvFilter.DataKinds = DataKinds.Client;
          locationFilter1.CustomFilter = locationPvFilter;
          City city = locationDataProvider.GetCity(locationFilter1, out businessResult);
          if (this.CheckBusinessResult(businessResult) && Lanlavik.PV.Core.Parcels.PAC.PACRules.IsMandatoryReimplantationDepartment(city.RegionLevel2Code))
            parentView.PlotPAC.MandatoryReimplantation = false;
        }
      }
      // PAC-associated specifications are recomputed for this plot only when an islet was set
      // before.
      if (e.OldValue.HasValue)
        this.UpdatePACAssociatedPlotSpecifications(new List<Guid>()
        {
          parentView.Id
        }, null);
    }

    /// <summary>
    /// Gets the islet through the module's LookupIsletDataProvider instance and passes the result
    /// to CheckBusinessResult before returning its Value.
    /// </summary>
    public LookupIslet GetLookupIslet(Guid isletId)
    {
      BusinessResult<LookupIslet> entity = this.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntity(isletId);
      this.CheckBusinessResult(entity);
      return entity.Value;
    }
  }
}
