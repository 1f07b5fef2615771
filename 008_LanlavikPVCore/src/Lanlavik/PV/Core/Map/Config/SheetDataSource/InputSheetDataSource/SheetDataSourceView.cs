/*
 * Exposes the stored fields of a sheet data source (its id, format, address, layer or feature
 * name, sign-in flag, login, password and name) as bindable properties of a view. Each field has a
 * static descriptor, created once for the class. Each property's getter and setter only pass that
 * descriptor to the base class's GetValue and SetValue, so all reading and writing goes through
 * EntityViewBase. The name string given to each descriptor is the same as the name of the matching
 * property here.
 */
using System;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource.InputSheetDataSource
{
    /// <summary>
    /// View of a sheet data source (a WMS, WFS or raster source of a sheet: its format, address, layer and sign-in), as
    /// the data source screen and its format lookup edit it.
    /// </summary>
    public class SheetDataSourceView : EntityViewBase<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource>
    {
        /// <summary>
        /// This is the one descriptor with no value type and no name string. It is typed only by
        /// the entity and this view, unlike the value descriptors that follow.
        /// </summary>
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView> SheetDataSourceViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView>();

        /// <summary>
        /// The descriptors are static and readonly, so every view instance shares them. The value
        /// type given here (Guid, DataSourceFormat, string or bool) is the type GetValue returns
        /// for that field.
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, Guid>("Id");

        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, DataSourceFormat> FormatProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, DataSourceFormat>("Format");

        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string> UrlProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string>("Url");

        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string> FeatureOrLayerNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string>("FeatureOrLayerName");

        /// <summary>
        /// A plain bool flag. Nothing in this view links it to Login and Password, which are read
        /// and set on their own whatever its value.
        /// </summary>
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, bool> IsAuthenticatedProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, bool>("IsAuthenticated");

        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string> LoginProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string>("Login");

        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string> PasswordProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string>("Password");

        public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource, SheetDataSourceView, string>("Name");

        public Guid Id
        {
            get => GetValue(IdProperty);
            // Setters hand the value and its descriptor to SetValue with no checks, so null or
            // empty strings and any Format value pass through unchanged at this level.
            set => SetValue(IdProperty, value);
        }

        public DataSourceFormat Format
        {
            get => GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        public string Url
        {
            get => GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public string FeatureOrLayerName
        {
            get => GetValue(FeatureOrLayerNameProperty);
            set => SetValue(FeatureOrLayerNameProperty, value);
        }

        public bool IsAuthenticated
        {
            get => GetValue(IsAuthenticatedProperty);
            set => SetValue(IsAuthenticatedProperty, value);
        }

        public string Login
        {
            get => GetValue(LoginProperty);
            set => SetValue(LoginProperty, value);
        }

        public string Password
        {
            get => GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public string Name
        {
            get => GetValue(NameProperty);
            // Name is kept apart from Url and FeatureOrLayerName, and the view derives none of
            // them from another.
            set => SetValue(NameProperty, value);
        }
    }
}
