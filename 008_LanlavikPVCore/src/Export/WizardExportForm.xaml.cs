using Lanlavik.Windows;
using Lanlavik.Runtime.InteropServices;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Host;
using System;
using System.Windows;

namespace Lanlavik.PV.Core.Export
{
  /// <summary>
  /// Wizard Export form.
  /// </summary>
  public partial class WizardExportForm : Lanlavik.Progiciel.Windows.UIForm
  {

    /// <summary>
    /// Gets or sets wizard Export module.
    /// </summary>
    public WizardExportModule Module
    {
      get { return (WizardExportModule)this.InternalModule; }
      set { this.InternalModule = value; }
    }

    /// <summary>
    /// Initializes wizard Export module.
    /// </summary>
    private void InitializeModule(IEFormParameters param)
    {
      Module = new WizardExportModule(param);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WizardExportForm"/> class.
    /// </summary>
    public WizardExportForm()
    {
      // The module and the visual tree are built only once the parameters arrive, not in the
      // constructor.
      this.PrepareParamChanged += WizardExportForm_PrepareParamChanged;

      // when the window is loaded, a start step request is done
      this.Loaded += new RoutedEventHandler(WizardExportForm_Loaded);
    }

    void Module_ReportClosed(object sender, EventArgs e)
    {
      // WORKAROUND : issue 18142
      // GotFocus event doesn't exist for Window, so Focus method could not be called if control is not rendered visible.
      // Here is the explanation about this issue -> http://msdn.microsoft.com/fr-fr/library/system.widows.window.gotfocus%28v=vs.90%29.aspx
      FocusHelper.DelayedFocus(this);
    }

    /// <summary>
    /// Prepare Changed event
    /// </summary>
    /// <remarks>
    /// Create module, components and connections
    /// </remarks>
    private void WizardExportForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
    {
      // Other parameter types are ignored, but the handler still unsubscribes below, so a single
      // preparation attempt is ever made.
      if (e.Param is IEFormParameters)
      {
        var param = (IEFormParameters)e.Param;

        // The module must exist before InitializeComponent so that bindings resolve against it.
        InitializeModule(param);
        InitializeComponent();

        Module.NeedWizardStart += Module_NeedWizardStart;
        this.WizardControl.Finished += WizardControl_Finished;

        Module.ReportClosed += Module_ReportClosed;
      }

      this.PrepareParamChanged -= WizardExportForm_PrepareParamChanged;
    }

    /// <summary>
    /// The "need wizard start" event is raised from IE's module.
    /// </summary>
    void Module_NeedWizardStart(object sender, EventArgs e)
    {
      // This blocks until the dialog closes; the code after it runs only once the window is
      // closed.
      this.ShowDialog();

      // new wizard started from report or another wizard
      if (WizardControl.Manager != null)
      {
        //close this wizard
        this.Module.CancelEdit();
        try
        {
          // Close can throw while the window is still loading; that case is swallowed.
          this.Close();
        }
        catch (InvalidOperationException)
        { }// closed during onLoad event
        WizardControl.Finished -= this.WizardControl_Finished;
      }
      Module.NeedWizardStart -= new EventHandler<EventArgs>(Module_NeedWizardStart);
    }

    /// <summary>
    /// Launch the first step on form loaded.
    /// </summary>
    /// <param name="sender">The event's sender.</param>
    /// <param name="e">The event parameters.</param>
    private void WizardExportForm_Loaded(object sender, RoutedEventArgs e)
    {
      // The first step starts only once the window is loaded, and the handler detaches so a second
      // Loaded will not advance the wizard again.
      this.Module.NextStep();
      this.Loaded -= this.WizardExportForm_Loaded;
    }

    /// <summary>
    /// Closes this window at the end of the wizard.
    /// </summary>
    /// <param name="sender">The event's sender.</param>
    /// <param name="e">The event parameters.</param>
    private void WizardControl_Finished(object sender, WizardFinishedRoutedEventArgs e)
    {
      this.Close();
      this.WizardControl.Finished -= this.WizardControl_Finished;
    }
  }
}
