/*
 * Modal dialog that confirms an export. The OK button is enabled only while the finished-input
 * checkbox is checked. The OK and Cancel handlers set the private _send flag and close the window.
 * ExtendedShowDialog turns that flag into DialogResult.Ok or DialogResult.Cancel.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Host;
using System.Windows;

namespace Lanlavik.PV.Core.Prophyl
{
	/// <summary>
	/// Interaction logic for ExportProphylForm.xaml
	/// </summary>
	public partial class ExportProphylForm
	{
		private bool _send = false;

		public bool IsFinishedInput { get; set; }

		public ExportProphylForm() : base()
		{
			InitializeComponent();

			DefaultDialogHostButton = DialogHostButton.OK;
			xExportProphylOKButton.IsEnabled = false;

			this.DataContext = this;

			//evenement
			xIsFinishedInputCheckBox.Checked += XIsFinishedInputCheckBox_Checked;
			xIsFinishedInputCheckBox.Unchecked += XIsFinishedInputCheckBox_Unchecked;
			xExportProphylOKButton.Click += XExportProphylOKButton_Click;
			xExportProphylCancelButton.Click += XExportProphylCancelButton_Click;

		}

		/// <summary>
		/// Blocks until the window closes. Cancel, or closing the window before OK was ever
		/// clicked, leaves _send false and yields Cancel.
		/// </summary>
		public DialogResult ExtendedShowDialog()
		{
			this.ShowDialog();
			if (_send == false)
			{
				return DialogResult.Cancel;
			}
			return DialogResult.Ok;
		}

		private void XIsFinishedInputCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			xExportProphylOKButton.IsEnabled = true;
		}

		private void XIsFinishedInputCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			xExportProphylOKButton.IsEnabled = false;
		}

		private void XExportProphylCancelButton_Click(object sender, RoutedEventArgs e)
		{
			_send = false;
			this.Close();
		}

		private void XExportProphylOKButton_Click(object sender, RoutedEventArgs e)
		{
			_send = true;
			this.Close();
		}
	}
}
