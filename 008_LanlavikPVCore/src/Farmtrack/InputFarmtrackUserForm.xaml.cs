/*
 * Shows a login web page in an embedded browser control and watches each address change. Once the
 * address carries the success marker "svc_error=0", it cuts the access token out of the address,
 * stores it in Token and closes the form. The caller reads Token after the form has closed.
 */
using Lanlavik.Progiciel.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Farmtrack
{
	/// <summary>
	/// Logique d'interaction pour InputFarmtrackUserForm.xaml
	/// </summary>
	public partial class InputFarmtrackUserForm : UIForm
	{
		public InputFarmtrackUserModule Module { get; set; }
		private const string AuthAdressFormat = "https://farmtrack.ro/login.html?access_type={0}&duration={1}";
        public string Token { get; set; }

		public InputFarmtrackUserForm()
		{
			InitializeComponent();

			// Both placeholders of the address format are filled with -1 and 0.
			xFarmtrackWebInteropControl.Navigate(string.Format(InputFarmtrackUserForm.AuthAdressFormat, -1, 0));
			xFarmtrackWebInteropControl.AddressChanged += XFarmtrackWebInteropControl_AddressChanged;
		}

        private void XFarmtrackWebInteropControl_AddressChanged(object sender, RoutedEventArgs e)
        {
			if (string.IsNullOrEmpty(xFarmtrackWebInteropControl.Address))
			{
				return;
			}

			if (xFarmtrackWebInteropControl.Address.Contains("svc_error=0"))
			{
				// Recupère l'access_token
				string[] addressParts = xFarmtrackWebInteropControl.Address.Split(new string[] { "access_token=", "&svc_error=0" }, StringSplitOptions.RemoveEmptyEntries);
                // Split drops both markers as separators, so an address of the form
                // prefix?access_token=abc&svc_error=0 yields "prefix?" and "abc"; the second piece
                // is the token.
                Token = addressParts[1];
                Close();
			}
		}
    }
}
