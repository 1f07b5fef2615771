using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Representation;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Logique d'interaction pour InputSheetBusinessKindDetail.xaml
    /// </summary>
    public partial class InputSheetBusinessKindDetailControl : Lanlavik.Windows.UIControl
    {
        /// <summary>
        /// Initialise un nouveau contrôle InputSheetBusinessKindDetailControl.
        /// </summary>
        public InputSheetBusinessKindDetailControl()
        {
            InitializeComponent();
            this.xObjectBusinessKindDataGrid.PreviousDataValueCopying += XObjectBusinessKindDataGrid_PreviousDataValueCopying;
        }

        /// <summary>
        /// Recopie des données d'un tableau lors d'un changement de valeur (empêche la recopie de la cause d'exclusion associée entre éléments de types de géométries différents)
        /// </summary>
        /// <param name="sender">Emetteur de l'évenement.</param>
        /// <param name="e">Arguments de l'événement.</param>
        private void XObjectBusinessKindDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            // Only the associated exclusion cause column is guarded; values in every other column
            // are still copied from the previous row.
            if (e.LostFocusColumn == this.xLookupAssociatedExclusionCause)
            {
                ObjectBusinessKindView previousItem = (ObjectBusinessKindView)e.PreviousItem;
                ObjectBusinessKindView currentItem = (ObjectBusinessKindView)e.CurrentItem;
                if (previousItem.GeometryType != currentItem.GeometryType)
                {
                    // Marking the event handled blocks the copy, because an exclusion cause picked
                    // for one geometry type does not carry over to a row of another type.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Permet de gérer l'évenement de sélectionne la valeur d'aspect.
        /// </summary>
        /// <param name="sender">Emetteur de l'événement.</param>
        /// <param name="e">Arguments de l'événement.</param>
        private void AspectViewer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ObjectBusinessKindView objectBusinessKindView = (sender as ExtendedButton).DataContext as ObjectBusinessKindView;

            // The write-right check is made on the static ObjectBusinessKindView.AspectRightType,
            // so it applies to every row the same way; without write rights a double-click does
            // nothing.
            if (ObjectBusinessKindView.AspectRightType == Rights.RightType.Write)
            {
                Aspect aspect = objectBusinessKindView.UpdatingEntity.Aspect;
                // An object kind with no aspect yet gets a new blank one, so the editor always
                // opens on a non-null value.
                if (aspect == null)
                    aspect = new Aspect();

                new ConfigAspectForm(aspect, false, (objectBusinessKindView.Module as IMapModule).AspectDataProvider, AspectType.ObjectBusinessKind).ShowDialog(false);

                // The edited aspect is copied back into the row's view only after the modal dialog
                // has closed.
                objectBusinessKindView.Aspect.SetValues(aspect, true);
            }
        }
    }
}
