/*
 * Shows a fixed message box when LicenceUpdate is called, and does nothing else.
 */
using System.Windows;

namespace Lanlavik.PV.Core.Right
{
    public class LicenceManager
    {
        public LicenceManager()
        {
        }    

		public void LicenceUpdate()
		{
			Lanlavik.Windows.DialogBox.ShowMessage("Chargement des licences Agri intégrés", MessageBoxButton.OK);
		}
	}
}
