using Lanlavik.Windows.Data;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Location
{
    /// <summary>
    /// Représente la vue sur les régions de niveau 2
    /// </summary>
    public class RegionLevel2View : EntityViewBase<Progiciel.Data.PostalAddress.RegionLevel2>
    {
        #region [Code généré automatiquement: ne pas modifier]
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View> RegionLevel2ViewInstance; 
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string> CodeProperty; 
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string> NameProperty; 
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string> RegionLevel1CodeProperty; 
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string> CountryCodeIsoProperty; 


        static RegionLevel2View()
        {
            RegionLevel2ViewInstance = new EntityInstanceProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View>();
            CodeProperty = new EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string>("Code");
            NameProperty = new EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string>("Name");
            RegionLevel1CodeProperty = new EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string>("RegionLevel1Code");
            CountryCodeIsoProperty = new EntityValueProperty<Progiciel.Data.PostalAddress.RegionLevel2, RegionLevel2View, string>("CountryCodeIso");
            CodeProperty.IsNullable = false;
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RegionLevel1Code
        {
            get { return GetValue(RegionLevel1CodeProperty); }
            set { SetValue(RegionLevel1CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CountryCodeIso
        {
            get { return GetValue(CountryCodeIsoProperty); }
            set { SetValue(CountryCodeIsoProperty, value); }
        }
        #endregion
    }
}
