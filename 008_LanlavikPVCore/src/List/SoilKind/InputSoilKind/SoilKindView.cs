using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Rules;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.List.SoilKind.InputSoilKind
{
    /// <summary>
    /// Représente une vue de saisie de type de sol. 
    /// </summary>
    public class SoilKindView : EntityViewBase<Lanlavik.PV.Common.List.SoilKind.SoilKind>
    {
        public SoilKindView()
            : base()
        {
        }

        /// <summary>
        /// Identifiant unique de l'entité dans l'application.
        /// </summary>
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.SoilKind.SoilKind, SoilKindView, Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.List.SoilKind.SoilKind, SoilKindView, Guid>("Id");

        /// <summary>
        /// Libellé du type de sol.
        /// </summary>
        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        public static readonly EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, string> NameProperty = new EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, string>("Name");

        /// <summary>
        /// Code interne du type de sol.
        /// </summary>
        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }
        public static readonly EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, string> CodeProperty = new EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, string>("Code");

        /// <summary>
        ///    Visibilité de l'élément dans la liste.
        /// </summary>
        public short IsVisible
        {
            get { return GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.SoilKind.SoilKind, SoilKindView, short> IsVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.List.SoilKind.SoilKind, SoilKindView, short>("IsVisible");

        /// <summary>
        /// Liste des Départements 
        /// </summary>
        public ListView<Core.Location.RegionLevel2View> SoilKindRegionLevels2
        {
            get { return this.GetValue(SoilKindRegionLevels2Property); }
        }
        public static readonly EntityListProperty<PV.Common.List.SoilKind.SoilKind, SoilKindView, RegionLevel2, Location.RegionLevel2View> SoilKindRegionLevels2Property = new EntityListProperty<Common.List.SoilKind.SoilKind, SoilKindView, RegionLevel2, Location.RegionLevel2View>("SoilKindRegionLevels2");

        /// <summary>
        /// Id de table EDISoilKind.
        /// </summary>
        public int? EDISoilKindId
        {
            get { return this.GetValue(EDISoilKindIdProperty); }
            set { this.SetValue(EDISoilKindIdProperty, value); }
        }
        public static readonly EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, int?> EDISoilKindIdProperty = new EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, int?>("EDISoilKindId");

        /// <summary>
        /// Permet de savoir si le typesol est un typesol système ou non.
        /// </summary>
        public short IsSystem
        {
            get { return this.GetValue<short>(IsSystemProperty); }
            set { this.SetValue<short>(IsSystemProperty, value); }
        }
        public static readonly EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, short> IsSystemProperty = new EntityValueProperty<Common.List.SoilKind.SoilKind, SoilKindView, short>("IsSystem");
      
        /// <summary>
        ///    Instance de la vue de saisie.
        /// </summary>
        public static readonly EntityInstanceProperty<Common.List.SoilKind.SoilKind, Core.List.SoilKind.InputSoilKind.SoilKindView> SoilKindViewInstance = new EntityInstanceProperty<Common.List.SoilKind.SoilKind, SoilKindView>();

        static SoilKindView()
        {
            // Validation is attached once, in the static constructor, so it applies to every
            // SoilKindView instance.
            SoilKindViewInstance.Validating += SoilKindViewInstance_Validating;
        }

        /// <summary>
        /// Validation de l'instance des vues.
        /// </summary>
        /// <param name="sender">Source de l'evenement.</param>
        /// <param name="e">Argument de l'evenement.</param>
        private static void SoilKindViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.List.SoilKind.SoilKind, SoilKindView> e)
        {
            BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            // Only the required fields of the entity being updated are checked; violations are
            // merged into the event result to block the save.
            new SoilKindRule().CheckRequireFields(e.EntityView.UpdatingEntity, businessResult);
            if (businessResult.HasViolations())
            {
                e.BusinessResult.Merge(businessResult);
            }
        }

        /// <summary>
        /// Droit d'accès aux cellules du type de sol pour le client courant
        /// </summary>
        public RightType SoilKindCellRightType
        {
            get
            {
                // ZdpInstallation :
                // Zdp installe peux modifier toutes les cellules librement.
                // Typesol pas system et non system :
                // Cellules modifiable par l'utilisateur
                // Typesol system :
                // Nom, IsVisible, RegionLevel2
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.ZdpInstallation || IsSystem == 0)
                {
                    return RightType.Enabled;
                }
                else
                {
                    return RightType.Readonly;
                }
            }
        }

        /// <summary>
        /// Réponse à la question : l'utilisateur a-t-il le droit de modifier la cellule de la liste des Départements 
        /// </summary>
        public RightType RegionLevel2RightType
        {
            get
            {
                // Region cells are hidden when the solution country has no TargetCountries entry;
                // otherwise they follow the general cell right.
                if (EnumHelper.GetValueOfEnum<TargetCountries>(FunctionManagerClientHelper.GetSolutionCountryCode()) != TargetCountries.None)
                {
                    return SoilKindCellRightType;
                }
                else
                {
                    return RightType.Hidden;
                }
            }
        }

        /// <summary>
        /// Réponse à la question : l'utilisateur a-t-il le droit de modifier la cellule EDISoilKindId
        /// </summary>
        public RightType EDISoilKindRightType
        {
            get
            {
                // The EDI soil code is only shown for Italy and is hidden for every other country.
                if (EnumHelper.GetValueOfEnum<TargetCountries>(FunctionManagerClientHelper.GetSolutionCountryCode()) == TargetCountries.Italy)
                {
                    return SoilKindCellRightType;
                }
                else
                {
                    return RightType.Hidden;
                }
            }
        }
    }
}
