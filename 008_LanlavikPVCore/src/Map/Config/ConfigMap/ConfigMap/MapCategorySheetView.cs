namespace Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Windows.Media;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Core.Map.Config.Sheet;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Progiciel.Windows;

    /// <summary>
    /// Entité représentant un MapCategorySheet
    /// </summary>
    public class MapCategorySheetView : EntityViewBase< global::Lanlavik.PV.Common.Map.Config.MapCategorySheet >
    {
        /// <summary>
        /// Image correspondante à la fiche (selon son type)
        /// </summary>
        public object SheetImage
        {
            get
            {
                if (this.LookupSheet is Common.Map.Config.Sheet.LookupSheet lookupSheet)
                {
                    if (!string.IsNullOrEmpty(lookupSheet.SheetBusinessKind.Icon))
                        return (ImageSource)Application.Current.FindResource(lookupSheet.SheetBusinessKind.Icon);
                    else if (lookupSheet.SheetBusinessKind.SheetBusinessKindType == Common.Map.SheetBusinessKindType.Mee)
                        return (ImageSource)Application.Current.FindResource("Icone-24C4E309");
                    else
                        return (ImageSource)Application.Current.FindResource("IconeVecteursAutres");
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// LookupSheet associée (inutilisée normalement mais permet de fallback sur des anciennes fiches)
        /// </summary>
        public global::Lanlavik.PV.Common.Map.Config.Sheet.LookupSheet LookupSheet => this.Module.InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(this.SheetId);

        /// <summary>
        /// Doit-on utiliser l'entité déjà récupérée (true) ou faire un rafraichissement depuis le serveur (false)
        /// </summary>
        public bool IsLoaded { get; set; }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return this.GetValue<Guid>(IdProperty); }
            set { this.SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SheetId
        {
            get { return this.GetValue<Guid>(SheetIdProperty); }
            set { this.SetValue<Guid>(SheetIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsVirtualSheet
        {
            get { return this.GetValue<bool?>(IsVirtualSheetProperty); }
            set { this.SetValue<bool?>(IsVirtualSheetProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MinScale
        {
            get { return this.GetValue<int?>(MinScaleProperty); }
            set { this.SetValue<int?>(MinScaleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MaxScale
        {
            get { return this.GetValue<int?>(MaxScaleProperty); }
            set { this.SetValue<int?>(MaxScaleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return this.GetValue<string>(NameProperty); }
            set { this.SetValue<string>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsZoomable
        {
            get { return this.GetValue<bool?>(IsZoomableProperty); }
            set { this.SetValue<bool?>(IsZoomableProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public MapSheetSettingsView MapSheetSettings
        {
            get { return this.GetValue<MapSheetSettingsView>(MapSheetSettingsProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Order
        {
            get { return this.GetValue<int?>(OrderProperty); }
            set { this.SetValue<int?>(OrderProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsMovable
        {
            get { return this.GetValue<bool?>(IsMovableProperty); }
            set { this.SetValue<bool?>(IsMovableProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SheetBusinessKindId
        {
            get { return this.GetValue<Guid>(SheetBusinessKindIdProperty); }
            set { this.SetValue<Guid>(SheetBusinessKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SheetBusinessKindKind SheetBusinessKindKind
        {
            get { return this.GetValue<SheetBusinessKindKind>(SheetBusinessKindKindProperty); }
            set { this.SetValue<SheetBusinessKindKind>(SheetBusinessKindKindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ConnectionString
        {
            get { return this.GetValue<string>(ConnectionStringProperty); }
            set { this.SetValue<string>(ConnectionStringProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DataSourceKind DataSourceKind
        {
            get { return this.GetValue<DataSourceKind>(DataSourceKindProperty); }
            set { this.SetValue<DataSourceKind>(DataSourceKindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid DataSourceId
        {
            get { return this.GetValue<Guid>(DataSourceIdProperty); }
            set { this.SetValue<Guid>(DataSourceIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RightLinkLevel RightLinkLevel
        {
            get { return this.GetValue<RightLinkLevel>(RightLinkLevelProperty); }
            set { this.SetValue<RightLinkLevel>(RightLinkLevelProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DataSourceFormat? UserDataSourceFormat
        {
            get { return this.GetValue<DataSourceFormat?>(UserDataSourceFormatProperty); }
            set { this.SetValue<DataSourceFormat?>(UserDataSourceFormatProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView> MapCategorySheetViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid> IdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid> SheetIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid>("SheetId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, bool?> IsVirtualSheetProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, bool?>("IsVirtualSheet");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, int?> MinScaleProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, int?>("MinScale");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, int?> MaxScaleProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, int?>("MaxScale");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, string> NameProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, bool?> IsZoomableProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, bool?>("IsZoomable");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, global::Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView> MapSheetSettingsProperty = new EntityReferenceProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, global::Lanlavik.PV.Common.Map.Config.MapSheetSettings, MapSheetSettingsView>("MapSheetSettings");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, int?> OrderProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, int?>("Order");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, bool?> IsMovableProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, bool?>("IsMovable");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid> SheetBusinessKindIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid>("SheetBusinessKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, SheetBusinessKindKind> SheetBusinessKindKindProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, SheetBusinessKindKind>("SheetBusinessKindKind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, string> ConnectionStringProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, string>("ConnectionString");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, DataSourceKind> DataSourceKindProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, DataSourceKind>("DataSourceKind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid> DataSourceIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, Guid>("DataSourceId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, RightLinkLevel> RightLinkLevelProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, RightLinkLevel>("RightLinkLevel");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, DataSourceFormat?> UserDataSourceFormatProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView, DataSourceFormat?>("UserDataSourceFormat");
    }
}
