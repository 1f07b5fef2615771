using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery.InputFertilizerDeliveryNote
{
    /// <summary>
    /// Vue d'un object de commerce
    /// </summary>
	public class FertilizerDeliveryNoteView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote>
	{
		/// <summary>
		/// Instance de la propriété FertilizerDeliveryNoteView
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView> FertilizerDeliveryNoteViewInstance;
		/// <summary>
		/// Propriété Id
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Guid> IdProperty;

		/// <summary>
		/// Propriété DeliveryDate
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.DateTime>> DeliveryDateProperty;

		/// <summary>
		/// Propriété FarmGroupId
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>> FarmGroupIdProperty;

		/// <summary>
		/// Propriété HarvestYearId
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Guid> HarvestYearIdProperty;

		/// <summary>
		/// Propriété Code
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, string> CodeProperty;

		/// <summary>
		/// Propriété ProducerId
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>> ProducerIdProperty;

		/// <summary>
		/// Propriété ReceiverId
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>> ReceiverIdProperty;

		/// <summary>
		/// Propriété FertilizerId
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>> FertilizerIdProperty;

		/// <summary>
		/// Propriété DomainId
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<int>> DomainIdProperty;

		/// <summary>
		/// Propriété Comment
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, string> CommentProperty;

		/// <summary>
		/// Propriété Quantity
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<decimal>> QuantityProperty;

		/// <summary>
		/// Propriété SpreadingCollection
		/// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView> SpreadingCollectionProperty;
        
        /// <summary>
        /// % N
        /// </summary>
        [DependOn("FertilizerId")]
        public decimal N
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(FertilizerId))
                    return Fertilizer == null ? (decimal)0 : Fertilizer.FertilizerComponentDataSet.Description.N;
                else
                    return (decimal)0;        
            }
        }
        
        /// <summary>
        /// % P2O5
        /// </summary>
        [DependOn("FertilizerId")]
        public decimal P2O5
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(FertilizerId))
                    return Fertilizer == null ? (decimal)0 : Fertilizer.FertilizerComponentDataSet.Description.P2O5;
                else
                    return (decimal)0;
            }
        }
        
        /// <summary>
        /// % K2O
        /// </summary>
        [DependOn("FertilizerId")]
        public decimal K2O
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(FertilizerId))
                    return Fertilizer == null ? (decimal)0 : Fertilizer.FertilizerComponentDataSet.Description.K2O;
                else
                    return (decimal)0;
            }
        }
        /// <summary>
        /// Quantité N
        /// </summary>
        [DependOn("Quantity")]
        [DependOn("N")]
        public decimal QuantityN
        {
            get
            {
                if (Quantity > (decimal)0 && N > 0)
                    return Math.Round(((decimal)Quantity) * N * GetUnitConversion(UnitId));
                else
                    return (decimal)0;        
            }
        }
        
        /// <summary>
        /// Quantité P2O5
        /// </summary>
        [DependOn("Quantity")]
        [DependOn("P2O5")]
        public decimal QuantityP2O5
        {
            get
            {
                if (Quantity > (decimal)0 && P2O5 > 0)
                    return Math.Round(((decimal)Quantity) * P2O5 * GetUnitConversion(UnitId));
                else
                    return (decimal)0;        
            }
        }
        
        /// <summary>
        /// Quantité K2O
        /// </summary>
        [DependOn("Quantity")]
        [DependOn("K2O")]
        public decimal QuantityK2O
        {
            get
            {
                if (Quantity > (decimal)0 && K2O > 0)
                    return Math.Round(((decimal)Quantity) * K2O * GetUnitConversion(UnitId));
                else
                    return (decimal)0;        
            }
        }

        /// <summary>
        /// Code unité du produit
        /// </summary>
        [DependOn("FertilizerId")]
        public string UnitSymbol
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(FertilizerId))
                {
                    return Fertilizer == null ? string.Empty : Fertilizer.UnitSymbol;
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Id unité du produit
        /// </summary>
        [DependOn("FertilizerId")]
        public Guid UnitId
        {
            get
            {
                if (!GuidHelper.IsNullOrEmpty(FertilizerId))
                {
                    return Fertilizer == null ? Guid.Empty : Fertilizer.UnitId;
                }
                else
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Obtient le fertilisant
        /// </summary>
        [DependOn("FertilizerId")]
        public LookupSupply Fertilizer
        {
            get
            {
                if (FertilizerId.IsNullOrEmpty()) 
                    return null;
                LookupSupply supply = Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(FertilizerId.Value);
                if (supply == null)
                {
                    LookupSupplyDataProvider dataProvider = Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                    LookupSupplyFilter filter = new LookupSupplyFilter();
                    filter.IdsToLoad = new HashSet<Guid> { FertilizerId.Value };
                    filter.LoadingLevel = LoadingLevel.Full;
                    filter.SupplyCategories = SupplyCategories.Fertilize;
                    filter.DataKinds = DataKinds.OriginalData;
                    BusinessResult<IEnumerable<LookupSupply>> result = dataProvider.GetEntities(filter);
                    CheckBusinessResult(result);
                    if (result.Value.Any())
                    {
                        supply = result.Value.First();
                    }                    
                }
                return supply;
            }
        }

        /// <summary>
        /// Retourne le groupe d'exploitations rattaché ou null si non trouvé
        /// </summary>
        [DependOn("FarmGroupId")]
        public LookupFarmGroup FarmGroup
        {
            get
            {
                if (!FarmGroupId.HasValue)
                    return null;
                LookupFarmGroup farmGroup = Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(FarmGroupId.Value);
                if (farmGroup == null)
                {
                    LookupFarmGroupDataProvider dataProvider = Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description);
                    LookupFarmGroupFilter filter = new LookupFarmGroupFilter();
                    filter.IdsToLoad = new HashSet<Guid> { FarmGroupId.Value };
                    filter.LoadingLevel = LoadingLevel.Full;
                    BusinessResult<IEnumerable<LookupFarmGroup>> result = dataProvider.GetEntities(filter);
                    CheckBusinessResult(result);
                    if (result.Value.Any())
                    {
                        farmGroup = result.Value.First();
                    }
                }
                return farmGroup;
            }
        }

        /// <summary>
        /// Indique si le destinataire de l'épandage est une exploitation
        /// </summary>
        [DependOn("ReceiverId")]
        public bool IsFarmReceiver
        {
            get
            {
                if (ReceiverId.HasValue && !GuidHelper.IsNullOrEmpty(ReceiverId.Value))
                {
                    LookupFarm farm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(ReceiverId.Value);
                    if (farm == null)
                    {
                        LookupFarmDataProvider dataProvider = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
                        LookupFarmFilter filter = new LookupFarmFilter();
                        filter.LoadingLevel = LoadingLevel.Light;
                        filter.IdsToLoad = new HashSet<Guid> { ReceiverId.Value };
                        BusinessResult<List<LookupFarm>> result = dataProvider.GetEntities(filter);
                        if (result.IsSuccess && !result.Value.IsNullOrEmpty())
                        {
                            return true; 
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the total worked surface
        /// </summary>
        [DependOn("SpreadingCollection.Count")]
        [DependOn("SpreadingCollection[AnyItems].WorkedSurface")]
        public decimal TotalWorkedSurface 
        { 
            get 
            {
                return SpreadingCollection.Any() ? SpreadingCollection.Sum(x => x.WorkedSurface).Value : 0;
            } 
        }
        
		
		/// <summary>
        /// Constructeur statique de FertilizerDeliveryNoteView
		/// </summary>
        static FertilizerDeliveryNoteView()
        {
            FertilizerDeliveryNoteViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView>();
            IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Guid>("Id");
            DeliveryDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.DateTime>>("DeliveryDate");
            FarmGroupIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>>("FarmGroupId");
            HarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Guid>("HarvestYearId");
            CodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, string>("Code");
            ProducerIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>>("ProducerId");
            ReceiverIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>>("ReceiverId");
            FertilizerIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<System.Guid>>("FertilizerId");
            DomainIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<int>>("DomainId");
            CommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, string>("Comment");
            QuantityProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, System.Nullable<decimal>>("Quantity");
            SpreadingCollectionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView>("SpreadingCollection");
            FertilizerDeliveryNoteViewInstance.Validating += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView>>(FertilizerDeliveryNoteViewInstance_Validating);
            FertilizerDeliveryNoteViewInstance.Initialized += (sender, e) => e.EntityView.FertilizerDeliveryNoteViewInstance_Initialized(sender, e);
            ((ListPropertyDescriptor<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView, Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Lanlavik.Windows.Data.ListView<FertilizerDeliveryNoteSpreadingView>>)SpreadingCollectionProperty).CurrentItemChange += (sender, e) => ((FertilizerDeliveryNoteView)e.EntityView).SpreadingCollectionProperty_CurrentItemChange(sender, e);
        }

        
        #region SpreadingCollection

        /// <summary>
        /// SpreadingCollection CurrentItemChange
        /// </summary>
        private void SpreadingCollectionProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<FertilizerDeliveryNoteSpreadingView> e)
        {
            // On met à jour la quantité totale si on a bien changé d'épandage en cours de saisie (ce qui veut dire qu'on était en train d'éditer un épandage)
            if (e.OldCurrentItem != null)
                UpdateTotalQuantity();
        }

        /// <summary>
        /// Met à jour la quantité totale en fonction de la somme de celle des épandages
        /// </summary>
        public void UpdateTotalQuantity()
        {
            if (this.SpreadingCollection.Any())
            {
                this.BeginEdit();
                this.Quantity = SpreadingCollection.Sum(x => x.Quantity).Value;
            }
        }
        #endregion

        /// <summary>
        /// Efface toute la collection des épandages
        /// </summary>
        internal bool ClearSpreadingCollection()
        {
            if (this.SpreadingCollection.Any())
            {
                if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Fertilizing.FertilizerDelivery.InputFertilizerDeliveryNoteForm.ConfirmFertilizerIdChange")) == MessageBoxResult.OK)
                {
                    this.BeginEdit();
                    this.SpreadingCollection.Clear();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validation de l'instance de FertilizerDeliveryNoteView
        /// </summary>
        /// <param name="sender">Instance de FertilizerDeliveryNoteView</param>
        /// <param name="e">Evènement</param>
        static void FertilizerDeliveryNoteViewInstance_Validating(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView> e)
		{
			e.BusinessResult.Merge(FertilizerDeliveryNoteRule.CheckFertilizerDeliveryNoteRequiredFields(e.EntityView.UpdatingEntity));
		}

        /// <summary>
        /// Initialisation de l'instance de FertilizerDeliveryNoteView
        /// </summary>
        /// <param name="sender">Instance de FertilizerDeliveryNoteView</param>
        /// <param name="e">Evènement</param>
        private void FertilizerDeliveryNoteViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.InstanceCreation)
                return;
            // Forçage de la récupération des données produit lors du chargement
            if (!GuidHelper.IsNullOrEmpty(this.FertilizerId))
            {
                LookupSupplyDataProvider dataProvider = this.Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                LookupSupplyFilter filter = new LookupSupplyFilter();
                filter.IdsToLoad = new HashSet<Guid> { this.FertilizerId.Value };
                dataProvider.GetEntities(filter);
            }     
        }

        /// <summary>
        /// Obtient la conversion d'unité du produit
        /// </summary>
        /// <param name="unitId">Id de l'unité</param>
        private decimal GetUnitConversion(Guid unitId)
        {
            decimal conversion = 1000; 
            decimal? unitConversion = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetUnitConversion(unitId);
            if (unitConversion > 0)
            {
                unitConversion = unitConversion / conversion;
            }

            return unitConversion.GetValueOrDefault(1);
        }
        
		/// <summary>
		/// Propriété Id
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }
        
		/// <summary>
		/// Propriété DeliveryDate
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> DeliveryDate
        {
            get { return this.GetValue(DeliveryDateProperty); }
            set { this.SetValue(DeliveryDateProperty, value); }
        }
        
		/// <summary>
		/// Propriété FarmGroupId
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> FarmGroupId
        {
            get { return this.GetValue(FarmGroupIdProperty); }
            set { this.SetValue(FarmGroupIdProperty, value); }
        }
        
		/// <summary>
		/// Propriété HarvestYearId
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId
        {
            get { return this.GetValue(HarvestYearIdProperty); }
            set { this.SetValue(HarvestYearIdProperty, value); }
        }
        
		/// <summary>
		/// Propriété Code
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return this.GetValue(CodeProperty); }
            set { this.SetValue(CodeProperty, value); }
        }
        
		/// <summary>
		/// Propriété ProducerId
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> ProducerId
        {
            get { return this.GetValue(ProducerIdProperty); }
            set { this.SetValue(ProducerIdProperty, value); }
        }
        
		/// <summary>
		/// Propriété ReceiverId
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> ReceiverId
        {
            get { return this.GetValue(ReceiverIdProperty); }
            set { this.SetValue(ReceiverIdProperty, value); }
        }
        
		/// <summary>
		/// Propriété FertilizerId
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> FertilizerId
        {
            get { return this.GetValue(FertilizerIdProperty); }
            set { this.SetValue(FertilizerIdProperty, value); }
        }
        
		/// <summary>
		/// Propriété DomainId
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> DomainId
        {
            get { return this.GetValue(DomainIdProperty); }
            set { this.SetValue(DomainIdProperty, value); }
        }
        
		/// <summary>
		/// Propriété Comment
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Comment
        {
            get { return this.GetValue(CommentProperty); }
            set { this.SetValue(CommentProperty, value); }
        }
        
		/// <summary>
		/// Propriété Quantity
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Quantity
        {
            get { return this.GetValue(QuantityProperty); }
            set { this.SetValue(QuantityProperty, value); }
        }
        
		/// <summary>
		/// Propriété SpreadingCollection
		/// </summary>
		/// <value>valeur de la propriété</value>
	    [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<FertilizerDeliveryNoteSpreadingView> SpreadingCollection
        {
            get { return this.GetValue(SpreadingCollectionProperty); }
        }
        
    }
}
