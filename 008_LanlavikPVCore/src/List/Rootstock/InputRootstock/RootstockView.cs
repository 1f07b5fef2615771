using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Rootstock;
using System;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Rootstock.InputRootstock
{
	public class RootstockView : EntityViewBase<Common.List.Rootstock.Rootstock>
	{
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.List.Rootstock.Rootstock, RootstockView> RootstockViewInstance
        = new EntityInstanceProperty<Common.List.Rootstock.Rootstock, RootstockView>();
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, System.Nullable<short>> IsVisibleProperty
        = new EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, System.Nullable<short>>("IsVisible");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, System.Nullable<global::System.Guid>> NationalIdProperty
        = new EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, System.Nullable<global::System.Guid>>("NationalId");

		[Lanlavik.Data.DependOnAttribute("NationalId")]
		public string ReferentialForeground
		{
			get
			{
				if (NationalId == null)
				{
					return "Black";
				}
				else
				{
					LookupRootstock national = Module.InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).GetEntity(NationalId.Value);
					if (national != null)
					{
						return PVLookupHelper.GetForeground(national.IsReferential, national.IsVisible);
					}
					else
					{
						return "Black";
					}
				}
			}
		}

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<short> IsVisible
		{
			get
			{
				return GetValue<System.Nullable<short>>(IsVisibleProperty);
			}
			set
			{
				SetValue<System.Nullable<short>>(IsVisibleProperty, value);
			}
		}
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<global::System.Guid> NationalId
		{
			get
			{
				return GetValue<System.Nullable<global::System.Guid>>(NationalIdProperty);
			}
			set
			{
				SetValue<System.Nullable<global::System.Guid>>(NationalIdProperty, value);
			}
		}
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, string> NameProperty
        = new EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, string>("Name");
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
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
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, global::System.Guid> IdProperty
        = new EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, global::System.Guid>("Id");
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid Id
		{
			get
			{
				return GetValue<global::System.Guid>(IdProperty);
			}
			set
			{
				SetValue<global::System.Guid>(IdProperty, value);
			}
		}
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, string> CodeEDIProperty
        = new EntityValueProperty<Common.List.Rootstock.Rootstock, RootstockView, string>("CodeEDI");
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CodeEDI
		{
			get
			{
				return GetValue<string>(CodeEDIProperty);
			}
			set
			{
				SetValue<string>(CodeEDIProperty, value);
			}
		}
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Common.List.Rootstock.Rootstock, RootstockView, Lanlavik.PV.Common.Map.Representation.Aspect, Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView> AspectProperty
        = new EntityReferenceProperty<Common.List.Rootstock.Rootstock, RootstockView, Lanlavik.PV.Common.Map.Representation.Aspect, Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView>("Aspect");
		
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView Aspect
		{
			get
			{
				return GetValue<Lanlavik.PV.Core.Map.Representation.ConfigAspect.AspectView>(AspectProperty);
			}
		}
		// ***********************************************************************
		// Code personnalisé à partir d'ici.
		// Exécuter l'outil de génération de code pour réinitialiser le code généré.
		// ***********************************************************************

		static RootstockView()
		{
			RootstockViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Common.List.Rootstock.Rootstock, RootstockView>>(RootstockViewInstance_Validating);
			NameProperty.Changed += NameProperty_Changed;
		}

		private static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Rootstock.Rootstock, RootstockView, string> e)
		{
			if (e.EntityView.NationalId == null && !string.IsNullOrEmpty(e.CurrentValue))
			{
				LookupRootstock lookupRootstock = e.EntityView.Module.InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription).GetEntityByName(e.CurrentValue);
				if (lookupRootstock != null)
				{
					e.EntityView.NationalId = lookupRootstock.Id;
				}
			}
		}

		// Validation métier
		private static void RootstockViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.List.Rootstock.Rootstock, RootstockView> e)
		{
			BusinessResult required = RootstockRule.CheckRequiredFields(e.EntityView.UpdatingEntity);
			if (required.HasViolations())
			{
				e.BusinessResult.Merge(required);
			}
		}
	}
}
