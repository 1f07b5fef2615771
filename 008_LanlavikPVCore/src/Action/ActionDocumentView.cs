using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Harvest;

namespace Lanlavik.PV.Core.Action
{
    #region ActionDocumentView
    public class ActionDocumentView : EntityViewBase<ActionDocument>
    {

        public ActionDocumentView()
            : base()
        { }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView> ActionDocumentViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue<System.Guid>(IdProperty);
            }
            set
            {
                SetValue<System.Guid>(IdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Guid> ActionIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Guid>("ActionId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ActionId
        {
            get
            {
                return GetValue<System.Guid>(ActionIdProperty);
            }
            set
            {
                SetValue<System.Guid>(ActionIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, string> PlateformIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, string>("PlateformId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PlateformId
        {
            get
            {
                return GetValue<string>(PlateformIdProperty);
            }
            set
            {
                SetValue<string>(PlateformIdProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue<string>(NameProperty);
            }
            set
            {
                SetValue<string>(NameProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Nullable<System.DateTime>> UtcDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Nullable<System.DateTime>>("UtcDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> UtcDate
        {
            get
            {
                return GetValue<System.Nullable<System.DateTime>>(UtcDateProperty);
            }
            set
            {
                SetValue<System.Nullable<System.DateTime>>(UtcDateProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Nullable<System.Int64>> SizeProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, System.Nullable<System.Int64>>("Size");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int64> Size
        {
            get
            {
                return GetValue<System.Nullable<System.Int64>>(SizeProperty);
            }
            set
            {
                SetValue<System.Nullable<System.Int64>>(SizeProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, string> PathProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, string>("Path");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Path
        {
            get
            {
                return GetValue<string>(PathProperty);
            }
            set
            {
                SetValue<string>(PathProperty, value);
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, byte[]> StreamProperty = new EntityValueProperty<Lanlavik.PV.Common.Action.ActionDocument, ActionDocumentView, byte[]>("Stream");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public byte[] Stream
        {
            get
            {
                return GetValue<byte[]>(StreamProperty);
            }
            set
            {
                SetValue<byte[]>(StreamProperty, value);
            }
        }
    }
    #endregion
}
