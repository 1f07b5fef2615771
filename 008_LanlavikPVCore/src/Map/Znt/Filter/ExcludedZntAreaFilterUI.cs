/*
 * Holds the ZNT kind filter for entering non-treatable zones: two lists, Aqua and Resident, of
 * kind ids, each with a checked flag, plus view wrappers that expose them to the UI.
 * ExcludedZntAreaFilterUIView maps each list to a ListView of ZntKindView through list properties
 * named after the entity's members. Each ZntKindView resolves its display label from the ZNT kind
 * lookup.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using System.Collections.Generic;
using System.Linq;
using System;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Znt.Filter
{/// <summary>
     /// Constantes de filtrage propre à l'application: saisie des zones non traitable (ZNT)
     /// </summary>    
    public class ExcludedZntAreaFilterUI
    {
        public List<ZntKind> Aqua { get; set; }
        public List<ZntKind> Resident { get; set; }
        public bool IsEmpty()
        {
            // Counts as empty when every kind in both lists is checked, so no kind is left out.
            // Two empty lists also give true, and a null list makes All throw.
            return Aqua.All(item => item.IsChecked) && Resident.All(item => item.IsChecked);
        }
    }

    public class ZntKind
    {
        public Guid Id { get; set; }
        public bool IsChecked { get; set; }
    }
    public class ExcludedZntAreaFilterUIView : EntityViewBase<ExcludedZntAreaFilterUI>
    {
        /// <summary>
        /// These are read-only because the list objects come from AquaProperty and
        /// ResidentProperty, which bind to the entity's lists of the same names.
        /// </summary>
        public ListView<ZntKindView> Aqua { get { return GetValue<ListView<ZntKindView>>(AquaProperty); } }
        public ListView<ZntKindView> Resident { get { return GetValue<ListView<ZntKindView>>(ResidentProperty); } }

        public static readonly EntityInstanceProperty<ExcludedZntAreaFilterUI, ExcludedZntAreaFilterUIView> ExcludedZntAreaFilterUIViewInstance = new EntityInstanceProperty<ExcludedZntAreaFilterUI, ExcludedZntAreaFilterUIView>();
        public static readonly EntityListProperty<ExcludedZntAreaFilterUI, ExcludedZntAreaFilterUIView, ZntKind, ZntKindView> AquaProperty = new EntityListProperty<ExcludedZntAreaFilterUI, ExcludedZntAreaFilterUIView, ZntKind, ZntKindView>("Aqua");
        public static readonly EntityListProperty<ExcludedZntAreaFilterUI, ExcludedZntAreaFilterUIView, ZntKind, ZntKindView> ResidentProperty = new EntityListProperty<ExcludedZntAreaFilterUI, ExcludedZntAreaFilterUIView, ZntKind, ZntKindView>("Resident");
    }

    public class ZntKindView : EntityViewBase<ZntKind>
    {
        public Guid Id { get { return GetValue<Guid>(IdProperty); } set { SetValue<Guid>(IdProperty, value); } }
        public bool IsChecked { get { return GetValue<bool>(IsCheckedProperty); } set { SetValue<bool>(IsCheckedProperty, value); } }

        public static readonly EntityValueProperty<ZntKind, ZntKindView, Guid> IdProperty = new EntityValueProperty<ZntKind, ZntKindView, Guid>("Id");
        public static readonly EntityValueProperty<ZntKind, ZntKindView, bool> IsCheckedProperty = new EntityValueProperty<ZntKind, ZntKindView, bool>("IsChecked");

        /// <summary>
        /// The name is read from ZntKindDataProvider content keyed by Id, so that provider must
        /// already hold the kind. DependOn ties Label to Id.
        /// </summary>
        [DependOn(nameof(Id))]
        public string Label { get { return Module.InstanceFor(ZntKindDataProvider.Description).Content[Id].Name; } }

    }
}
