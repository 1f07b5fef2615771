using Lanlavik.Data;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
    /// <summary>
    /// Exposes one link between a plot and its land block, along with the outcome and areas of the
    /// overlap correction.
    /// </summary>
    public class PlotIsletExtensionView : EntityViewBase<PlotIsletExtension>
    {
        /// <summary>
        /// Propriété retournant l'id du lien entre une parcelle est son ilot
        /// </summary>
        public System.Guid Id
        {
            get { return Entity.Id; }
        }
        /// <summary>
        /// Propriété retournant l'id de la parcelle
        /// </summary>
        public System.Guid MapObjectId
        {
            get { return Entity.MapObjectId; }
        }
        /// <summary>
        /// Propriété retournant l'id de l'ilot
        /// </summary>
        public System.Guid IsletId
        {
            get { return Entity.IsletId; }
        }

        /// <summary>
        /// Id de la ressource de l'icône à afficher 
        /// </summary>
        [DependOn("State")]
        public string WarningIconResourceId
        {
            get
            {
                // Each correction outcome maps to its own icon resource, with impossible
                // correction shown as an error rather than an alert.
                switch (State)
                {
                    case CorrectionStates.Impossible:
                        return "IconeErreur";
                    case CorrectionStates.Uncorrected:
                        return "IconeAlerte2";
                    case CorrectionStates.Corrected:
                        return "IconeAlerte1";
                    default:
                        // Any CorrectionStates value not listed here throws when the icon is
                        // bound, so a new state needs its own icon case.
                        throw new System.NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Propriété permettant d'obtenir la parcelle associée
        /// </summary>
        public PlotView PlotView
        {
            // Plain auto-properties: assigning them raises no change notification, unlike the
            // values backed by view properties.
            get;
            set;
        }

        /// <summary>
        /// Propriété permettant d'obtenir la parcelle
        /// </summary>
        public Plot Plot
        {
            get;
            set;
        }


        /// <summary>
        /// Etat de la correction
        /// </summary>
        public CorrectionStates State
        {
            get { return GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        /// <summary>
        /// A new view reports the Corrected state until a value is set, so it shows the
        /// IconeAlerte1 icon by default.
        /// </summary>
        public static readonly ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, CorrectionStates> StateProperty =
            new ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, CorrectionStates>("State", CorrectionStates.Corrected);

        /// <summary>
        /// Flage stockant l'information si une surface de la parcelle est située sur les zones libres de l'ilot 
        /// </summary>
        public bool IsOutsideIslet
        {
            get { return GetValue(IsOutsideIsletProperty); }
            set { SetValue(IsOutsideIsletProperty, value); }
        }
        /// <summary>
        /// Defaults to false, meaning the plot is treated as lying inside its land block until set
        /// otherwise.
        /// </summary>
        public static readonly ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, bool> IsOutsideIsletProperty =
            new ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, bool>("IsOutsideIslet", false);

        /// <summary>
        /// Surface avant l'intersection
        /// </summary>
        public double OriginalArea
        {
            get { return GetValue(OriginalAreaProperty); }
            set { SetValue(OriginalAreaProperty, value); }
        }
        public static readonly ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, double> OriginalAreaProperty =
            new ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, double>("OriginalArea");

        /// <summary>
        /// Surface après l'intersection
        /// </summary>
        public double CorrectedArea
        {
            get { return GetValue(CorrectedAreaProperty); }
            set { SetValue(CorrectedAreaProperty, value); }
        }
        public static readonly ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, double> CorrectedAreaProperty =
            new ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, double>("CorrectedArea");

        /// <summary>
        /// Surface retirée lors de l'intersection avec les zones libres des ilots
        /// </summary>
        public int RemovedArea
        {
            get { return GetValue(RemovedAreaProperty); }
            set { SetValue(RemovedAreaProperty, value); }
        }
        /// <summary>
        /// Unlike the original and corrected areas, the removed and added areas are held as whole
        /// numbers.
        /// </summary>
        public static readonly ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, int> RemovedAreaProperty =
            new ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, int>("RemovedArea");

        /// <summary>
        /// Surface ajoutée lors de l'intersection avec les zones libres des ilots
        /// </summary>
        public int AddedArea
        {
            get { return GetValue(AddedAreaProperty); }
            set { SetValue(AddedAreaProperty, value); }
        }
        public static readonly ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, int> AddedAreaProperty =
            new ViewBase<PlotIsletExtension>.ViewValueProperty<PlotIsletExtensionView, int>("AddedArea");

        /// <summary>
        /// Calcul la différenc eentre la surface après/avant
        /// </summary>
        [DependOn("CorrectedArea")]
        [DependOn("OriginalArea")]
        public int AreaDifference
        {
            get
            {
                // The difference is truncated toward zero, not rounded: 12.7 - 10.0 gives 2, and
                // 10.0 - 12.7 gives -2. A shrinking plot yields a negative value.
                return (int)(CorrectedArea - OriginalArea);
            }
        }

        /// <summary>
        /// Identifiant de la ressource pour l'information de l'état de l'ilot
        /// </summary>
        public static string InformationResourceId
        {
            // Shared by every instance, because the information icon does not depend on the state
            // of any one link.
            get
            {
                return "IconeInformation";
            }
        }
    }
}
