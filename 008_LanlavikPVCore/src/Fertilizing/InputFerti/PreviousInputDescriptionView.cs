namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
	using System;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.PV.Common.Fertilizing;
	
	/// <summary>
	/// Entity view associated with the PreviousInputDescription entity definition.
	/// </summary>
	public class PreviousInputDescriptionView : EntityViewBase<PreviousInputDescription> 
	{

		static PreviousInputDescriptionView()
		{
			PreviousInputDescriptionViewInstance.Initialized += (sender, e) => e.EntityView.PreviousInputDescriptionViewInstanceInitialized(sender, e);
		}

		public void PreviousInputDescriptionViewInstanceInitialized(object sender, EntityInstancePropertyInitializedEventArgs<PreviousInputDescription, PreviousInputDescriptionView> e)
		{
      // Allow navigation errors with PreviousInputFertilizers
      if (e.Trigger == EntityInstancePropertyInitializedTrigger.EntityInstanceSet)
			{
				// nothing to do
				return;
			}
			
			this.PreviousInputFertilizers.CanNavigateOnError = true;			
		}

		#region Property Declarations

		#region PreviousInputDescriptionViewInstance

		/// <summary>
		/// The property descriptor associated to this instance of the view class. (Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty&lt;PreviousInputDescription, PreviousInputDescriptionView&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PreviousInputDescription, PreviousInputDescriptionView> PreviousInputDescriptionViewInstance = new EntityInstanceProperty<PreviousInputDescription, PreviousInputDescriptionView>();

		#endregion
		#region PreviousInputFertilizers

		/// <summary>
		/// Collection of the Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer with PreviousInputFertilizersProperty (Lanlavik.Windows.Data.PropertyDescription.EntityListProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer, PreviousInputFertilizerView&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<PreviousInputDescription, PreviousInputDescriptionView, PreviousInputFertilizer, PreviousInputFertilizerView> PreviousInputFertilizersProperty = new EntityListProperty<PreviousInputDescription, PreviousInputDescriptionView, PreviousInputFertilizer, PreviousInputFertilizerView>("PreviousInputFertilizers");

		/// <summary>
		/// Gets the Lanlavik.PV.Common.Fertilizing.PreviousInputFertilizer collection having PreviousInputFertilizersProperty as a property descriptor. (Lanlavik.Windows.Data.ListView&lt;PreviousInputFertilizerView&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.Windows.Data.ListView<PreviousInputFertilizerView> PreviousInputFertilizers
		{
			get
			{
				return base.GetValue(PreviousInputFertilizersProperty);
			}
		}

		#endregion	
		#region PenultimateMineralIntakeDoseK

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseK property with property descriptor PenultimateMineralIntakeDoseKProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PenultimateMineralIntakeDoseKProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PenultimateMineralIntakeDoseK");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseK property having PenultimateMineralIntakeDoseKProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PenultimateMineralIntakeDoseK
		{
			get
			{
				return base.GetValue(PenultimateMineralIntakeDoseKProperty);
			}
			set
			{
				base.SetValue(PenultimateMineralIntakeDoseKProperty, value);
			}
		}

		#endregion
		#region PenultimateMineralIntakeDoseP

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseP property with property descriptor PenultimateMineralIntakeDosePProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PenultimateMineralIntakeDosePProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PenultimateMineralIntakeDoseP");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseP property having PenultimateMineralIntakeDosePProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PenultimateMineralIntakeDoseP
		{
			get
			{
				return base.GetValue(PenultimateMineralIntakeDosePProperty);
			}
			set
			{
				base.SetValue(PenultimateMineralIntakeDosePProperty, value);
			}
		}

		#endregion
		#region PenultimateMineralIntakeDoseMG

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseMG property with property descriptor PenultimateMineralIntakeDoseMGProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PenultimateMineralIntakeDoseMGProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PenultimateMineralIntakeDoseMG");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseMG property having PenultimateMineralIntakeDoseMGProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PenultimateMineralIntakeDoseMG
		{
			get
			{
				return base.GetValue(PenultimateMineralIntakeDoseMGProperty);
			}
			set
			{
				base.SetValue(PenultimateMineralIntakeDoseMGProperty, value);
			}
		}

		#endregion
		#region PreviousMineralIntakeDoseK

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseK property with property descriptor PreviousMineralIntakeDoseKProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PreviousMineralIntakeDoseKProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PreviousMineralIntakeDoseK");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseK property having PreviousMineralIntakeDoseKProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PreviousMineralIntakeDoseK
		{
			get
			{
				return base.GetValue(PreviousMineralIntakeDoseKProperty);
			}
			set
			{
				base.SetValue(PreviousMineralIntakeDoseKProperty, value);
			}
		}

		#endregion
		#region PreviousMineralIntakeDoseN

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseN property with property descriptor PreviousMineralIntakeDoseNProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PreviousMineralIntakeDoseNProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PreviousMineralIntakeDoseN");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseN property having PreviousMineralIntakeDoseNProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PreviousMineralIntakeDoseN
		{
			get
			{
				return base.GetValue(PreviousMineralIntakeDoseNProperty);
			}
			set
			{
				base.SetValue(PreviousMineralIntakeDoseNProperty, value);
			}
		}

		#endregion
		#region PreviousMineralIntakeDoseP

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseP property with property descriptor PreviousMineralIntakeDosePProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PreviousMineralIntakeDosePProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PreviousMineralIntakeDoseP");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseP property having PreviousMineralIntakeDosePProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PreviousMineralIntakeDoseP
		{
			get
			{
				return base.GetValue(PreviousMineralIntakeDosePProperty);
			}
			set
			{
				base.SetValue(PreviousMineralIntakeDosePProperty, value);
			}
		}

		#endregion
		#region PreviousMineralIntakeDoseMG

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseMG property with property descriptor PreviousMineralIntakeDoseMGProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PreviousMineralIntakeDoseMGProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PreviousMineralIntakeDoseMG");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseMG property having PreviousMineralIntakeDoseMGProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PreviousMineralIntakeDoseMG
		{
			get
			{
				return base.GetValue(PreviousMineralIntakeDoseMGProperty);
			}
			set
			{
				base.SetValue(PreviousMineralIntakeDoseMGProperty, value);
			}
		}

		#endregion
		#region PreviousMineralIntakeDoseCa

		/// <summary>
		/// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseCa property with property descriptor PreviousMineralIntakeDoseCaProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PreviousMineralIntakeDoseCaProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PreviousMineralIntakeDoseCa");

		/// <summary>
		/// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PreviousMineralIntakeDoseCa property having PreviousMineralIntakeDoseCaProperty as a descriptor. (Nullable&lt;int&gt;)
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> PreviousMineralIntakeDoseCa
		{
			get
			{
				return base.GetValue(PreviousMineralIntakeDoseCaProperty);
			}
			set
			{
				base.SetValue(PreviousMineralIntakeDoseCaProperty, value);
			}
		}

        #endregion
        #region PenultimateMineralIntakeDoseCa

        /// <summary>
        /// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseCa property with property descriptor PenultimateMineralIntakeDoseCaProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> PenultimateMineralIntakeDoseCaProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("PenultimateMineralIntakeDoseCa");

        /// <summary>
        /// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.PenultimateMineralIntakeDoseCa property having PenultimateMineralIntakeDoseCaProperty as a descriptor. (Nullable&lt;int&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> PenultimateMineralIntakeDoseCa
        {
            get
            {
                return base.GetValue(PenultimateMineralIntakeDoseCaProperty);
            }
            set
            {
                base.SetValue(PenultimateMineralIntakeDoseCaProperty, value);
            }
        }

        #endregion
       
        #region Minus3MineralIntakeDoseCa

        /// <summary>
        /// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.Minus3MineralIntakeDoseCa property with property descriptor Minus3MineralIntakeDoseCaProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> Minus3MineralIntakeDoseCaProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("Minus3MineralIntakeDoseCa");

        /// <summary>
        /// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.Minus3MineralIntakeDoseCa property having Minus3MineralIntakeDoseCaProperty as a descriptor. (Nullable&lt;int&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Minus3MineralIntakeDoseCa
        {
            get
            {
                return base.GetValue(Minus3MineralIntakeDoseCaProperty);
            }
            set
            {
                base.SetValue(Minus3MineralIntakeDoseCaProperty, value);
            }
        }

        #endregion
        #region Minus4MineralIntakeDoseCa

        /// <summary>
        /// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.Minus4MineralIntakeDoseCa property with property descriptor Minus4MineralIntakeDoseCaProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> Minus4MineralIntakeDoseCaProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("Minus4MineralIntakeDoseCa");

        /// <summary>
        /// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.Minus4MineralIntakeDoseCa property having Minus4MineralIntakeDoseCaProperty as a descriptor. (Nullable&lt;int&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Minus4MineralIntakeDoseCa
        {
            get
            {
                return base.GetValue(Minus4MineralIntakeDoseCaProperty);
            }
            set
            {
                base.SetValue(Minus4MineralIntakeDoseCaProperty, value);
            }
        }

        #endregion
        #region Minus5MineralIntakeDoseCa

        /// <summary>
        /// Access to the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.Minus5MineralIntakeDoseCa property with property descriptor Minus5MineralIntakeDoseCaProperty (Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty&lt;PreviousInputDescription, PreviousInputDescriptionView, System.Nullable&lt;int&gt;&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>> Minus5MineralIntakeDoseCaProperty = new EntityValueProperty<PreviousInputDescription, PreviousInputDescriptionView, System.Nullable<int>>("Minus5MineralIntakeDoseCa");

        /// <summary>
        /// Gets or sets the Lanlavik.PV.Common.Fertilizing.PreviousInputDescription.Minus5MineralIntakeDoseCa property having Minus5MineralIntakeDoseCaProperty as a descriptor. (Nullable&lt;int&gt;)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Minus5MineralIntakeDoseCa
        {
            get
            {
                return base.GetValue(Minus5MineralIntakeDoseCaProperty);
            }
            set
            {
                base.SetValue(Minus5MineralIntakeDoseCaProperty, value);
            }
        }

		#endregion
		
		#endregion
	}
}
