namespace Lanlavik.PV.Core.Mobility.WizardOrganismMobility
{
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.Reflection;
    using Lanlavik.PV.Common.Third.Farm;
    
    ///<summary>
    ///Définit la vue associée à l'entité FarmGroupBasket.
    ///Attention : Ce fichier est généré à partir du modèle de l'entité.
    ///            Il ne faut pas le modifier, toute modification sera perdue.
    ///            Pour rajouter des propriétés ou des méthodes :
    ///            - soit modifier le modèle d'entité (FarmGroupBasket.cs)
    ///            - soit modifier ou rajouter une classe FarmGroupBasketView simple
    ///            - soit utiliser le mot clé partial dans une nouvelle classe FarmGroupBasketView
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    [global::System.Reflection.ObfuscationAttribute(Feature="renaming", Exclude=false)]
    [global::System.Reflection.ObfuscationAttribute(Feature="properties renaming", Exclude=false)]
    partial class FarmGroupBasketView
    {
        
        #region Private Fields
        
    /// <summary>
    /// Propriété FarmGroupBasketViewInstance
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket, FarmGroupBasketView> FarmGroupBasketViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket, FarmGroupBasketView>();
        
        /// <summary>
        /// Propriété Id
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView,global::System.Guid> IdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView,global::System.Guid>("Id");
        
        /// <summary>
        /// Propriété Name
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView,string> NameProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView,string>("Name");
        
        /// <summary>
        /// Propriété FarmBaskets
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView,global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView> FarmBasketsProperty = new EntityListProperty<global::Lanlavik.PV.Common.Third.Farm.FarmGroupBasket,FarmGroupBasketView,global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView>("FarmBaskets");
        #endregion
        
        #region Public Properties
        
        /// <summary>
        /// Obtient ou définit la propriété Id
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id {
            get {
                // Id is read from the property store. Guid is a value type, so it is never null.
                return this.GetValue<global::System.Guid>(IdProperty);
            }
            set {
                // Id writes go through SetValue so that change notification is raised for bound
                // controls.
                this.SetValue<global::System.Guid>(IdProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété Name
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Name {
            get {
                // Name is read from the property store under the "Name" key, which here is the
                // group's own name, not a farm name.
                return this.GetValue<global::System.String>(NameProperty);
            }
            set {
                // Name writes go through SetValue so that change notification is raised for bound
                // controls.
                this.SetValue<global::System.String>(NameProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété FarmBaskets
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<FarmBasketView> FarmBaskets {
            // FarmBaskets has no setter. Farms are added to or removed from the returned ListView
            // instead of being replaced as a whole, so that the FarmBasketView wrappers stay
            // synchronised with the entity's FarmBasket list.
            get {
                return this.GetValue<ListView<FarmBasketView>>(FarmBasketsProperty);
            }
        }
        #endregion
        
        #region Constructeur(s)
        
        /// <summary>
        /// Initialise un nouvelle instance de <see cref=" Lanlavik.PV.Core.Mobility.WizardOrganismMobility.FarmGroupBasketView"/>.
        /// </summary>
        public FarmGroupBasketView()
            : base()
        {
            
        }
        #endregion
    }
}
