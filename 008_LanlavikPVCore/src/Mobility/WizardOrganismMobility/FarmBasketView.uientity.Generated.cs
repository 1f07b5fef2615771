namespace Lanlavik.PV.Core.Mobility.WizardOrganismMobility
{
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.Reflection;
    using Lanlavik.PV.Common.Third.Farm;
    
    ///<summary>
    ///Définit la vue associée à l'entité FarmBasket.
    ///Attention : Ce fichier est généré à partir du modèle de l'entité.
    ///            Il ne faut pas le modifier, toute modification sera perdue.
    ///            Pour rajouter des propriétés ou des méthodes :
    ///            - soit modifier le modèle d'entité (FarmBasket.cs)
    ///            - soit modifier ou rajouter une classe FarmBasketView simple
    ///            - soit utiliser le mot clé partial dans une nouvelle classe FarmBasketView
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    [global::System.Reflection.ObfuscationAttribute(Feature="renaming", Exclude=false)]
    [global::System.Reflection.ObfuscationAttribute(Feature="properties renaming", Exclude=false)]
    partial class FarmBasketView
    {
        
        #region Private Fields
        
    /// <summary>
    /// Propriété FarmBasketViewInstance
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket, FarmBasketView> FarmBasketViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket, FarmBasketView>();
        
        /// <summary>
        /// Propriété Code
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string> CodeProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string>("Code");
        
        /// <summary>
        /// Propriété CityName
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string> CityNameProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string>("CityName");
        
        /// <summary>
        /// Propriété Name
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string> NameProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string>("Name");
        
        /// <summary>
        /// Propriété PACIdentification
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string> PACIdentificationProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string>("PACIdentification");
        
        /// <summary>
        /// Propriété Siret
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string> SiretProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Third.Farm.FarmBasket,FarmBasketView,string>("Siret");
        #endregion
        
        #region Public Properties
        
        /// <summary>
        /// Obtient ou définit la propriété Code
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Code {
            get {
                // Code is read from the property store under the "Code" key.
                // FarmGroupBasketView.FarmCodes reads this value for every farm in a group.
                return this.GetValue<global::System.String>(CodeProperty);
            }
            set {
                // Code writes go through SetValue so that change notification reaches bound grids.
                // FarmCodes in the group view is computed on read, so it does not get a
                // notification from this setter.
                this.SetValue<global::System.String>(CodeProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété CityName
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String CityName {
            get {
                // CityName is read from the property store under the "CityName" key, which must
                // match the FarmBasket member name.
                return this.GetValue<global::System.String>(CityNameProperty);
            }
            set {
                // CityName writes go through SetValue so that bound controls are notified of the
                // change.
                this.SetValue<global::System.String>(CityNameProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété Name
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Name {
            get {
                // Name is read from the property store under the "Name" key. FarmNames in the
                // group view concatenates this value across all farms.
                return this.GetValue<global::System.String>(NameProperty);
            }
            set {
                // Name writes go through SetValue so that bound controls are notified of the
                // change.
                this.SetValue<global::System.String>(NameProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété PACIdentification
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String PACIdentification {
            get {
                // PACIdentification is read from the property store under the "PACIdentification"
                // key, which must match the entity member exactly, including its casing.
                return this.GetValue<global::System.String>(PACIdentificationProperty);
            }
            set {
                // PACIdentification writes go through SetValue so that bound controls are notified
                // of the change.
                this.SetValue<global::System.String>(PACIdentificationProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété Siret
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Siret {
            get {
                // Siret is read from the property store under the "Siret" key. FarmSirets in the
                // group view joins this value across all farms.
                return this.GetValue<global::System.String>(SiretProperty);
            }
            set {
                // Siret writes go through SetValue so that bound controls are notified of the
                // change.
                this.SetValue<global::System.String>(SiretProperty,value);
            }
        }
        #endregion
        
        #region Constructeur(s)
        
        /// <summary>
        /// Initialise un nouvelle instance de <see cref=" Lanlavik.PV.Core.Mobility.WizardOrganismMobility.FarmBasketView"/>.
        /// </summary>
        public FarmBasketView()
            : base()
        {
            
        }
        #endregion
    }
}
