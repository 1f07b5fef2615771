namespace Lanlavik.PV.Core.Fertilizing.InputFerti.Styles
{
    #region Usings

    using System.Windows.Media;

    #endregion

    /// <summary>
    /// This helper contains all the routines for the background of a cell of the FertiInputForm
    /// </summary>
    public static class FertiBrushHelper
    {
        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="FertiBrushHelper"/> class.
        /// </summary>
        static FertiBrushHelper()
        {
            // Brushes are created once in the static constructor and shared by every cell that
            // uses them.
            ReadOnlyBrush = new SolidColorBrush(Color.FromRgb(236, 236, 236));
            // Light green marks highlighted fields; the grey above marks read-only ones, so the
            // two must stay distinguishable from white.
            HighlightBrush = new SolidColorBrush(Color.FromRgb(206, 242, 223));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the read only brush.
        /// </summary>
        /// <value>The read only brush.</value>
        public static Brush ReadOnlyBrush { get; private set; }

        /// <summary>
        /// Gets the highlight brush.
        /// </summary>
        /// <value>The highlight brush.</value>
        public static Brush HighlightBrush { get; private set; }

        /// <summary>
        /// Gets the default brush.
        /// </summary>
        /// <value>The default brush.</value>
        public static Brush DefaultBrush
        {
            // Returns the shared system white brush on each read rather than a brush owned by this
            // class.
            get
            {
                return Brushes.White;
            }
        }

        #endregion
    }
}
