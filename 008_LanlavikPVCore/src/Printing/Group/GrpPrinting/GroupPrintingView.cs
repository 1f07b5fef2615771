using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.Document;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Printing.Group;

namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting {
    public class GroupPrintingView : EntityViewBase<GroupPrinting> {
        public GroupPrintingView() {
        }

        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView> GroupPrintingViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, Lanlavik.PV.Common.Printing.Document.DocumentCategory, DocumentCategoryView> DocumentCategoriesProperty = new EntityListProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, Lanlavik.PV.Common.Printing.Document.DocumentCategory, DocumentCategoryView>("DocumentCategories");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid> PlotIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid>("PlotIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid> FertilizerDeliveryNoteIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid>("FertilizerDeliveryNoteIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView> GroupPrintingSettingsProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, Lanlavik.PV.Common.Settings.GroupPrintingSettings, GroupPrintingSettingsView>("GroupPrintingSettings");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid> HarvestIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid>("HarvestIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid> SupplyIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid>("SupplyIds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid> ActionIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Printing.Group.GroupPrinting, GroupPrintingView, System.Guid>("ActionIds");
        #endregion //Properties

        #region AssociatedProperty

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<DocumentCategoryView> DocumentCategories {
            get {
                return GetValue(DocumentCategoriesProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> PlotIds {
            get {
                return GetValue(PlotIdsProperty);
            }
            set {
                SetValue(PlotIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> FertilizerDeliveryNoteIds {
            get {
                return GetValue(FertilizerDeliveryNoteIdsProperty);
            }
            set {
                SetValue(FertilizerDeliveryNoteIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public GroupPrintingSettingsView GroupPrintingSettings {
            get {
                return GetValue(GroupPrintingSettingsProperty);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> HarvestIds {
            get {
                return GetValue(HarvestIdsProperty);
            }
            set {
                SetValue(HarvestIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> SupplyIds {
            get {
                return GetValue(SupplyIdsProperty);
            }
            set {
                SetValue(SupplyIdsProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<System.Guid> ActionIds {
            get {
                return GetValue(ActionIdsProperty);
            }
            set {
                SetValue(ActionIdsProperty, value);
            }
        }
        #endregion //AssociatedProperty
    }
}
