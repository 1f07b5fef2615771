using System;
using System.ComponentModel;
using System.Windows;

using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
   /// <summary>
   /// Gest le tooltip pour les diagnostic
   /// </summary>
   public class ToolTipControler : System.Windows.DependencyObject, IDisposable
   {
      /// <summary>
      /// Module principal de la carte
      /// </summary>
      public IMapModule MainModule
      {
         get { return (IMapModule)this.GetValue(ToolTipControler.MainModuleProperty); }
         set { this.SetValue(ToolTipControler.MainModuleProperty, value); }
      }
      /// <summary>
      /// Module courant de la carte
      /// </summary>
      private IMapModule CurrentModule
      {
         get { return (IMapModule)this.GetValue(ToolTipControler.CurrentModuleProperty); }
         set { this.SetValue(ToolTipControler.CurrentModuleProperty, value); }
      }
      /// <summary>
      /// Traitment appellé lors de la modification du modèle courant de la carte
      /// </summary>
      /// <param name="d"></param>
      /// <param name="e"></param>
      private static void CurrentModule_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ((ToolTipControler)d).CurrentModule_Changed(e);
      }
      /// <summary>
      /// Traitment appellé lors de la modification du modèle courant de la carte
      /// </summary>
      /// <param name="e"></param>
      private void CurrentModule_Changed(DependencyPropertyChangedEventArgs e)
      {
         // Désactivation du tool
         if (this.ToolActive)
         {
            // Stop the tool before the module is swapped: StopTool removes it from
            // _currentModule.ToolManager, which still points at the old module here.
            this.StopTool();
         }

         // Changement du module
         IMapModule oldModule = e.OldValue as IMapModule;
         IMapModule newModule = e.NewValue as IMapModule;
         if (oldModule != null)
         {
            // Unsubscribe from the old module so a replaced module no longer triggers UpdateTool
            // on this controller.
            oldModule.PropertyChanged -= new PropertyChangedEventHandler(CurrentModule_PropertyChanged);
         }
         if (newModule != null)
         {
            newModule.PropertyChanged += new PropertyChangedEventHandler(CurrentModule_PropertyChanged);
         }
         // DiagnosisVisible and StartTool read this field, not the dependency property, so it must
         // be set before the restart below.
         this._currentModule = newModule;

         // Réactivation du tool si nécessaire
         if (this.DiagnosisVisible)
         {
            // The tool is now built and added to the new module's ToolManager.
            this.StartTool();
         }

         // Mise à jour
         this.Update();
      }
      /// <summary>
      /// Mise à jour de la carte
      /// </summary>
      public event EventHandler Updated;
      /// <summary>
      /// Mise à jour de la carte
      /// </summary>
      private void OnUpdated()
      {
         if (this.Updated != null)
            this.Updated(this, EventArgs.Empty);
      }
      /// <summary>
      /// Indique s'il faut afficher le tooltip
      /// </summary>
      public bool Visible
      {
         get;
         private set;
      }
      /// <summary>
      /// Accès à la MapObjectView à afficher dans le tooltip
      /// </summary>
      public IMapObjectView MapObjectView
      {
         get;
         private set;
      }

      /// <summary>
      /// Constructeur
      /// </summary>
      public ToolTipControler()
      {
         // UpdateTool
         this.UpdateTool();
         // Lien avec le MainModule
         System.Windows.Data.Binding currentModuleBinding = new System.Windows.Data.Binding("MainModule.CurrentModule");
         // The source is this controller, so CurrentModule follows MainModule.CurrentModule.
         // Setting MainModule to null resolves the binding to null, which runs
         // CurrentModule_Changed with a null new value.
         currentModuleBinding.Source = this;
         System.Windows.Data.BindingOperations.SetBinding(this, ToolTipControler.CurrentModuleProperty, currentModuleBinding);
      }
      /// <summary>
      /// Finaliseur
      /// </summary>
      ~ToolTipControler()
      {
         // A finalizer passes false, so managed objects are not touched. Only the disposed flag is
         // set.
         this.Dispose(false);
      }

      /// <summary>
      /// Libère les ressources
      /// </summary>
      /// <param name="disposing">true si l'appel est initié par Dispose, sinon false</param>
      private void Dispose(bool disposing)
      {
         if (!this._disposed)
         {
            if (disposing)
            {
               // Clearing MainModule empties the bound CurrentModule, which stops the tool and
               // unsubscribes from the module through CurrentModule_Changed.
               this.MainModule = null;
               if (this._labelFlyOver != null)
               {
                  // Désactivation de l'outil _labelFlyOver
                  this._labelFlyOver.Dispose();
               }
            }
            // Any later call to Dispose does nothing.
            this._disposed = true;
         }
      }

      /// <summary>
      /// Libère les ressources
      /// </summary>
      public void Dispose()
      {
         this.Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Modification de propriété du modèle
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void CurrentModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Only a change of diagnosis can switch the tool on or off. Other module properties are
         // ignored.
         if (e.PropertyName == "CurrentDiagnosis")
         {
            // Mise à jour de l'outil
            this.UpdateTool();
         }
      }

      /// <summary>
      /// Indique si l'objet peut possèder un diagnostic à afficher
      /// </summary>
      private bool DiagnosisVisible
      {
         get
         {
            if (this._currentModule == null)
               return false;

            // Each cast assumes the module type matches the sheet kind. A mismatch throws
            // InvalidCastException. A CurrentDiagnosis of 0 means no diagnosis is active.
            switch (this._currentModule.LookupModuleSheet.SheetBusinessKind.SheetBusinessKindKind)
            {
               case SheetBusinessKindKind.Plot:
                  return ((InputPlotModule)this._currentModule).CurrentDiagnosis != 0;
               case SheetBusinessKindKind.Islet:
                  return ((InputIsletModule)this._currentModule).CurrentDiagnosis != 0;
               case SheetBusinessKindKind.Ferti:
                  return ((InputFertiModule)this._currentModule).CurrentDiagnosis != 0;
               default:
                  return false;
            }
         }
      }
      /// <summary>
      /// Indique si le tool est actif
      /// </summary>
      private bool ToolActive
      {
         get
         {
            // The tool counts as active exactly while _labelFlyOver exists. StopTool resets it to
            // null.
            return this._labelFlyOver != null;
         }
      }
      /// <summary>
      /// Mise à jour de l'outil
      /// </summary>
      private void UpdateTool()
      {
         // Le outil fonctionne déjà avec ce diagnostic ?
         if (this.DiagnosisVisible == this.ToolActive)
            return;

         // Modification
         if (this.DiagnosisVisible)
         {
            // UpdateTool acts only when DiagnosisVisible and ToolActive differ. A repeated call
            // therefore never builds a second tool.
            this.StartTool();
         }
         else
         {
            this.StopTool();
         }

         // Mise à jour
         this.Update();
      }
      /// <summary>
      /// Démarrage de l'outil
      /// </summary>
      private void StartTool()
      {
         // Construction
         this._labelFlyOver = new ToolLabelFlyOver(this._currentModule.ToolManager);
         // Ajout à la carte
         this._currentModule.ToolManager.Add(this._labelFlyOver);
         // Chargement des styles
         this._labelFlyOver.SelectableLabelStyles.Add(UIMapHelper.DiagWarningLabelStyleId);
         // Abonnement des propriétés modifié
         this._labelFlyOver.PropertyChanged += new PropertyChangedEventHandler(this.LabelFlyOver_PropertyChanged);
         // Activation
         this._labelFlyOver.Active = true;
      }
      /// <summary>
      /// Arrêt de l'outil
      /// </summary>
      private void StopTool()
      {
         // Désactivation
         this._labelFlyOver.Active = false;
         // Désabonnement des propriétés modifié
         this._labelFlyOver.PropertyChanged -= new PropertyChangedEventHandler(this.LabelFlyOver_PropertyChanged);
         // Enlève de la carte
         if (this._currentModule.ToolManager != null)
         {
            // When ToolManager is null, removal is skipped, but the tool is still deactivated and
            // disposed.
            this._currentModule.ToolManager.Remove(this._labelFlyOver);
         }
         // Déconstruction
         this._labelFlyOver.Dispose();
         // Resetting to null makes ToolActive false, and Update then hides the tooltip.
         this._labelFlyOver = null;
      }

      /// <summary>
      /// Indique si l'outil doit être rafraichi
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void LabelFlyOver_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Any property change of the fly-over tool re-evaluates the tooltip. Updated is raised
         // only when the result actually changes.
         this.Update();
      }

      /// <summary>
      /// Mise à jour de valeurs du contrôle
      /// </summary>
      private void Update()
      {
         // Récupération de l'objet cartographique
         bool visible = false;
         IMapObjectView mapObjectView = null;
         // FlyOverRef is null when nothing is under the mouse, so the tooltip stays hidden with no
         // view.
         if (this.ToolActive && this._labelFlyOver.FlyOverRef != null)
         {
            switch (this._currentModule.LookupModuleSheet.SheetBusinessKind.SheetBusinessKindKind)
            {
               case SheetBusinessKindKind.Plot:
                  // The view is kept even when it has no warnings. The tooltip shows only if the
                  // diagnosis has at least one item. A view of another type throws on the cast,
                  // while null passes through.
                  var plotView = (PlotView)((InputPlotModule)this._currentModule).GetIMapObjectView(this._labelFlyOver.FlyOverRef.Id);
                  mapObjectView = plotView;
                  visible = plotView != null && plotView.Diagnosis != null && plotView.Diagnosis.Items.Count != 0;
                  break;
               case SheetBusinessKindKind.Islet:
                  var isletView = (IsletView)((InputIsletModule)this._currentModule).GetIMapObjectView(this._labelFlyOver.FlyOverRef.Id);
                  mapObjectView = isletView;
                  visible = isletView != null && isletView.Diagnosis != null && isletView.Diagnosis.Items.Count != 0;
                  break;
               case SheetBusinessKindKind.Ferti:
                  var fertiView = (FertiPlotView)((InputFertiModule)this._currentModule).GetIMapObjectView(this._labelFlyOver.FlyOverRef.Id);
                  mapObjectView = fertiView;
                  visible = fertiView != null && fertiView.Diagnosis != null && fertiView.Diagnosis.Items.Count != 0;
                  break;
               default:
                  mapObjectView = null;
                  visible = false;
                  break;
            }
         }

         // Mise à jour de la valeur
         bool updated = this.Visible != visible || this.MapObjectView != mapObjectView;
         // The comparison above uses the old values, so it must come before these assignments.
         // Views are compared by reference.
         this.Visible = visible;
         this.MapObjectView = mapObjectView;
         // Update
         if (updated)
            this.OnUpdated();
      }

      /// <summary>
      /// MainModule
      /// </summary>
      public static readonly System.Windows.DependencyProperty MainModuleProperty = System.Windows.DependencyProperty.Register(
         "MainModule", typeof(IMapModule), typeof(ToolTipControler),
         new System.Windows.PropertyMetadata(null));
      /// <summary>
      /// CurrentModule
      /// </summary>
      private static readonly System.Windows.DependencyProperty CurrentModuleProperty = System.Windows.DependencyProperty.Register(
         "CurrentModule", typeof(IMapModule), typeof(ToolTipControler),
         new System.Windows.PropertyMetadata(null, ToolTipControler.CurrentModule_Changed));

      /// <summary>
      /// Outil de survol
      /// </summary>
      private ToolLabelFlyOver _labelFlyOver;
      /// <summary>
      /// Module courant de la carte
      /// </summary>
      private IMapModule _currentModule;
      /// <summary>
      /// Indique si la méthode Dispose a déjà été appellée
      /// </summary>
      private bool _disposed;
   }
}
