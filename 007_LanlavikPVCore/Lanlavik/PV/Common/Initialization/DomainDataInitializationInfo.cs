using System.Collections.Generic;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// The data a new domain is given: sheets and their kinds, categories and sources, maps, treatment kinds and aspects
    /// (a null collection is copied from the referential), and the synchronisations to duplicate.
    /// </summary>
    public class DomainDataInitializationInfo
    {
        public List<SheetDataSource> SheetDataSources { get; set; }

        public SheetBusinessKindCollection SheetBusinessKinds { get; set; }

        public SheetCategoryCollection SheetCategories { get; set; }

        public SheetCollection Sheets { get; set; }

        public MapCollection Maps { get; set; }

        public TreatmentKindCollection TreatmentKinds { get; set; }

        public AspectCollection Aspects { get; set; }

        public SynchronizationInitializationInfo SynchronizationInitializationInfo { get; set; }
    }
}
