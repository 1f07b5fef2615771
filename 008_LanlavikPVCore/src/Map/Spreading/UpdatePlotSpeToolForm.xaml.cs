/*
 * Form that creates its UpdatePlotSpeToolModule before InitializeComponent and shows the SNA
 * option only when SpeToolHelper reports SNA subtraction as available.
 */
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public partial class UpdatePlotSpeToolForm : UIForm
	{
		public UpdatePlotSpeToolModule Module { get => (UpdatePlotSpeToolModule)this.InternalModule; private set => this.InternalModule = value; }
		public UpdatePlotSpeToolForm()
		{
			this.Module = new UpdatePlotSpeToolModule();
			this.InitializeComponent();
			xHandleSna.Visibility = SpeToolHelper.IsSubstractSnaAvailable() ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
