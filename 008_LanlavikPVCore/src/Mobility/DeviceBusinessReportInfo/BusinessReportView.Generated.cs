namespace Lanlavik.PV.Core.Mobility.DeviceBusinessReportInfo
{
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.Reflection;
    using Lanlavik.PV.Common.Report;
    
    ///<summary>
    ///Définit la vue associée à l'entité BusinessReport.
    ///Attention : Ce fichier est généré à partir du modèle de l'entité.
    ///            Il ne faut pas le modifier, toute modification sera perdue.
    ///            Pour rajouter des propriétés ou des méthodes :
    ///            - soit modifier le modèle d'entité (BusinessReport.cs)
    ///            - soit modifier ou rajouter une classe BusinessReportView simple
    ///            - soit utiliser le mot clé partial dans une nouvelle classe BusinessReportView
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    [global::System.Reflection.ObfuscationAttribute(Feature="renaming", Exclude=false)]
    [global::System.Reflection.ObfuscationAttribute(Feature="properties renaming", Exclude=false)]
    partial class BusinessReportView
    {
        
        #region Private Fields
        
    /// <summary>
    /// Propriété BusinessReportViewInstance
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Report.BusinessReport, BusinessReportView> BusinessReportViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Report.BusinessReport, BusinessReportView>();
        
        /// <summary>
        /// Propriété ReportImageId
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string> ReportImageIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string>("ReportImageId");
        
        /// <summary>
        /// Propriété Title
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string> TitleProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string>("Title");
        
        /// <summary>
        /// Propriété SubTitle
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string> SubTitleProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string>("SubTitle");
        
        /// <summary>
        /// Propriété Text
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string> TextProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Report.BusinessReport,BusinessReportView,string>("Text");
        #endregion
        
        #region Public Properties
        
        /// <summary>
        /// Obtient ou définit la propriété ReportImageId
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String ReportImageId {
            get {
                // The value is stored through ReportImageIdProperty in the view's property store
                // rather than in a field. ReportImage depends on this property, so its change
                // notification follows from here.
                return this.GetValue<global::System.String>(ReportImageIdProperty);
            }
            set {
                // Setting the value goes through SetValue so that change notification reaches the
                // binding layer and the ReportImage dependency. A plain backing field would bypass
                // both.
                this.SetValue<global::System.String>(ReportImageIdProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété Title
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Title {
            get {
                // Title is read from the view's property store under the "Title" key declared in
                // TitleProperty.
                return this.GetValue<global::System.String>(TitleProperty);
            }
            set {
                // Title writes go through SetValue so that bound report headers pick up the
                // change.
                this.SetValue<global::System.String>(TitleProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété SubTitle
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String SubTitle {
            get {
                // SubTitle is read from the property store under the "SubTitle" key declared in
                // SubTitleProperty.
                return this.GetValue<global::System.String>(SubTitleProperty);
            }
            set {
                // SubTitle writes go through SetValue so that change notification is raised for
                // bound controls.
                this.SetValue<global::System.String>(SubTitleProperty,value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété Text
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Text {
            get {
                // Text is read from the property store under the "Text" key. The descriptor name
                // must match the entity member name for the mapping to resolve.
                return this.GetValue<global::System.String>(TextProperty);
            }
            set {
                // Text writes go through SetValue. The string names given to each
                // EntityValueProperty are what bind these view members to BusinessReport members,
                // so renaming one side alone breaks the link.
                this.SetValue<global::System.String>(TextProperty,value);
            }
        }
        #endregion
        
        #region Constructeur(s)
        
        /// <summary>
        /// Initialise un nouvelle instance de <see cref=" Lanlavik.PV.Core.Mobility.DeviceBusinessReportInfo.BusinessReportView"/>.
        /// </summary>
        public BusinessReportView()
            : base()
        {
            
        }
        #endregion
    }
}
