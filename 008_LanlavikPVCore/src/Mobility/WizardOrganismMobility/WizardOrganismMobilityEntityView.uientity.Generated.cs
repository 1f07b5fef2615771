namespace Lanlavik.PV.Core.Mobility.WizardOrganismMobility
{
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Lanlavik.PV.Common.Mobility;
    
    ///<summary>
    ///Définit la vue associée à l'entité WizardOrganismMobilityEntity.
    ///Attention : Ce fichier est généré à partir du modèle de l'entité.
    ///            Il ne faut pas le modifier, toute modification sera perdue.
    ///            Pour rajouter des propriétés ou des méthodes :
    ///            - soit modifier le modèle d'entité (WizardOrganismMobilityEntity.cs)
    ///            - soit modifier ou rajouter une classe WizardOrganismMobilityEntityView simple
    ///            - soit utiliser le mot clé partial dans une nouvelle classe WizardOrganismMobilityEntityView
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    [global::System.Reflection.ObfuscationAttribute(Feature="renaming", Exclude=false)]
    [global::System.Reflection.ObfuscationAttribute(Feature="properties renaming", Exclude=false)]
    partial class WizardOrganismMobilityEntityView
    {
        
        #region Private Fields
        
    /// <summary>
    /// Propriété WizardOrganismMobilityEntityViewInstance
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity, WizardOrganismMobilityEntityView> WizardOrganismMobilityEntityViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity, WizardOrganismMobilityEntityView>();
        
        /// <summary>
        /// Propriété SyncBasketFarmGroups
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity,WizardOrganismMobilityEntityView,global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView> SyncBasketFarmGroupsProperty = new EntityListProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity,WizardOrganismMobilityEntityView,global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView>("SyncBasketFarmGroups");
        
        /// <summary>
        /// Propriété SyncBasketFarmGroupIds
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity,WizardOrganismMobilityEntityView,global::System.Guid> SyncBasketFarmGroupIdsProperty = new EntityListPrimitiveProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity,WizardOrganismMobilityEntityView,global::System.Guid>("SyncBasketFarmGroupIds");
        
        /// <summary>
        /// Propriété AllFarmGroups
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity,WizardOrganismMobilityEntityView,global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView> AllFarmGroupsProperty = new EntityListProperty<global::Lanlavik.PV.Common.Mobility.WizardOrganismMobilityEntity,WizardOrganismMobilityEntityView,global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView>("AllFarmGroups");
        #endregion
        
        #region Public Properties
        
        /// <summary>
        /// Obtient ou définit la propriété SyncBasketFarmGroups
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<FarmGroupBasketView> SyncBasketFarmGroups {
            get {
                // SyncBasketFarmGroups has no setter, so the list is changed in place. Each item
                // wraps a FarmGroupBasket of the entity's SyncBasketFarmGroups.
                return this.GetValue<ListView<FarmGroupBasketView>>(SyncBasketFarmGroupsProperty);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété SyncBasketFarmGroupIds
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Collections.Generic.IList<global::System.Guid> SyncBasketFarmGroupIds {
            get {
                // SyncBasketFarmGroupIds holds plain Guid values with no view wrappers, unlike the
                // two group lists.
                return this.GetValue<global::System.Collections.Generic.IList<global::System.Guid>>(SyncBasketFarmGroupIdsProperty);
            }
            set {
                // Replacing the whole list of ids goes through SetValue so that change
                // notification is raised.
                this.SetValue<global::System.Collections.Generic.IList<global::System.Guid>>(SyncBasketFarmGroupIdsProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété AllFarmGroups
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<FarmGroupBasketView> AllFarmGroups {
            get {
                // AllFarmGroups has no setter, so the list is changed in place.
                return this.GetValue<ListView<FarmGroupBasketView>>(AllFarmGroupsProperty);
            }
        }
        #endregion
        
        #region Constructeur(s)
        
        /// <summary>
        /// Initialise un nouvelle instance de <see cref=" Lanlavik.PV.Core.Mobility.WizardOrganismMobility.WizardOrganismMobilityEntityView"/>.
        /// </summary>
        public WizardOrganismMobilityEntityView()
            : base()
        {
            
        }
        #endregion
    }
}
