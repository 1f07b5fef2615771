using System;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Naming.InputNaming
{
	using Naming = Lanlavik.PV.Common.List.Naming.Naming;

	/// <summary>
	/// Définit une entité pour la dénomination d'un objet
	/// </summary>
	public class NamingView : EntityViewBase<Naming>
	{
		/// <summary>
		/// Représente l'instance de l'entité
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityInstanceProperty<Naming, NamingView> NamingViewInstance = new EntityInstanceProperty<Naming, NamingView>();

		/// <summary>
		/// Représente la propriété Identifiant
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<Naming, NamingView, Guid> IdProperty = new EntityValueProperty<Naming, NamingView, Guid>("Id");

		/// <summary>
		/// Représente la propriété Nom
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<Naming, NamingView, string> NameProperty = new EntityValueProperty<Naming, NamingView, string>("Name");

		/// <summary>
		/// Représente la propriété NationalId
		/// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<Naming, NamingView, Guid?> NationalIdProperty = new EntityValueProperty<Naming, NamingView, Guid?>("NationalId");

        /// <summary>
        /// Représente la propriété IsVisible
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<Naming, NamingView, Int16?> IsVisibleProperty = new EntityValueProperty<Naming, NamingView, Int16?>("IsVisible");

		/// <summary>
		/// Représente la propriété CodeEDI
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public readonly static EntityValueProperty<Naming, NamingView, string> CodeEDIProperty = new EntityValueProperty<Naming, NamingView, string>("CodeEDI");

		/// <summary>
		/// Représente la propriété Aspect (Référence)
		/// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityReferenceProperty<Naming, NamingView, Aspect, AspectView> AspectProperty = new EntityReferenceProperty<Naming, NamingView, Aspect, AspectView>("Aspect");

        static NamingView()
	    {
            ((UpdatablePropertyDescriptor<Naming, NamingView, string>)NameProperty).Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Naming, NamingView, string>>(NameProperty_Changed);
            NamingViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Naming, NamingView>>(NamingViewInstance_Validating);
	    }

	    private static void NamingViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Naming, NamingView> e)
		{
            BusinessResult result = NamingRule.CheckRequiredFields(e.EntityView.UpdatingEntity);
		    if (result.HasViolations())
		        e.BusinessResult.Merge(result);
		}

		private static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Naming, NamingView, string> e)
        {
            if (e.EntityView.NationalId.HasValue == false && !string.IsNullOrEmpty(e.CurrentValue))
            {
                LookupNaming lookupNaming = e.EntityView.Module.InstanceFor<LookupNamingDataProvider>(LookupNamingDataProvider.ContextDescription).GetEntityByName(e.CurrentValue);
                if (lookupNaming != null)
                    e.EntityView.NationalId = lookupNaming.Id;
            }
        }

        /// <summary>
        /// Renvoit le foreground du référentiel.
        /// </summary>
        [DependOn("NationalId")]
        public string ReferentialForeground
        {
            get
            {
                if (this.NationalId.HasValue)
                {
                    LookupNaming lookupNaming = this.Module.InstanceFor<LookupNamingDataProvider>(LookupNamingDataProvider.ContextDescription).GetEntity(this.NationalId.Value);
                    if (lookupNaming != null)
                        return PVLookupHelper.GetForeground(lookupNaming.IsReferential, lookupNaming.IsVisible);
                    return "Black";
                }
                return "Black";               
            }
        }

        
        /// <summary>
	    /// Obtient ou définit l'identifiant
	    /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return this.GetValue<Guid>(IdProperty);
            }

            set
            {
                this.SetValue<Guid>(IdProperty, value);
            }
        }
	    
	    /// <summary>
	    /// Obtient ou définit le nom
	    /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return this.GetValue<string>(NameProperty);
            }

            set
            {
                this.SetValue<string>(NameProperty, value);
            }
        }
	    
	    /// <summary>
	    /// Obtient ou définit l'identifiant national
	    /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? NationalId
        {
            get
            {
                return this.GetValue<Guid?>(NationalIdProperty);
            }

            set
            {
                this.SetValue<Guid?>(NationalIdProperty, value);
            }
        }

        /// <summary>
	    /// Obtient ou définit l'indicateur de visibilité
	    /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Int16? IsVisible
        {
            get
            {
                return this.GetValue<Int16?>(IsVisibleProperty);
            }

            set
            {
                this.SetValue<Int16?>(IsVisibleProperty, value);
            }
        }
	    
	    /// <summary>
	    /// Obtient ou définit le code EDI
	    /// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CodeEDI
		{
			get
			{
                return this.GetValue<string>(CodeEDIProperty);
			}
		
			set
			{
                this.SetValue<string>(CodeEDIProperty, value);
			}
		}
	    
	    /// <summary>
	    /// Obtient l'aspect
	    /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AspectView Aspect
        {
            get
            {
                return this.GetValue<AspectView>(AspectProperty);
            }
        }
    }
}
