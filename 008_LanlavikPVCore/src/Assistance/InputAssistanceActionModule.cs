/*
 * Holds the single assistance-action entity returned by IInputAssistanceActionService and runs the
 * sub-action that matches its selected AssistanceAction. Changing the selected action puts the
 * item into edit mode and resets the data of each sub-action. For UpdateOldRefPhyto, it builds a
 * list from an embedded CSV resource and matches each row to domain phytos by referential supply
 * id. It keeps only the rows whose domain name differs from the old name. The valid command
 * executes the chosen sub-action, and on success it reloads the entity, so the screen starts over
 * from fresh data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.ComponentModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;

using Lanlavik.PV.Common.Assistance;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto;
using System.IO;

namespace Lanlavik.PV.Core.Assistance
{
    /// <summary>
    /// Module of the UIForm InputAssistanceActionForm
    /// </summary>
    public class InputAssistanceActionModule : UIItemModule<AssistanceActionData, InputAssistanceAction.AssistanceActionDataView>
    {
        public static string UnauthorizedCharacters
        {
            get
            {
                return "0123456789&\"#'{}()[]|`_\\^@°+*/=$£¤%µ,?.;:§!<>";
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputAssistanceActionModule" /> class.
        /// </summary>
        public InputAssistanceActionModule()
            : base(UIModuleBaseOptions.NotNotifyEditing)
        {
            // Every module instance adds its handler to the shared static property descriptor.
            // Each handler then acts on its own module's CurrentItem.
            InputAssistanceAction.AssistanceActionDataView.AssistanceActionProperty.Changed += AssistanceActionProperty_Changed;
        }
        #endregion

        #region ValidActionCommand (view command)

        /// <summary>Describes the ValidActionCommand property.</summary>
        public static readonly ViewCommandProperty<InputAssistanceActionModule> ValidActionCommandProperty = new ViewCommandProperty<InputAssistanceActionModule>("ValidActionCommand", ValidActionCommandProperty_Execute);

        /// <summary>ValidActionCommand property value.</summary>
        /// <value>
        ///   <see cref="ViewCommand" /> value.
        /// </value>
        public ViewCommand ValidActionCommand
        {
            get { return GetValue<ViewCommand>(ValidActionCommandProperty); }
        }

        /// <summary>
        /// The static command callback forwards to the module instance held in EntityView.
        /// </summary>
        private static void ValidActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputAssistanceActionModule> e)
        {
            e.EntityView.ValidActionCommandExecuteInternal();
        }

        /// <summary>
        /// The result of the chosen sub-action's Execute decides whether the data is reloaded. For
        /// None, or for any value without a case, good stays false and nothing happens.
        /// </summary>
        internal void ValidActionCommandExecuteInternal()
        {
            bool good = false;

            switch (this.CurrentItem.AssistanceAction)
            {
                case AssistanceAction.RenameUser:
                    good = this.CurrentItem.RenameUser.Execute();
                    break;
                case AssistanceAction.RenameFarmGroup:
                    good = this.CurrentItem.RenameFarmGroup.Execute();
                    break;
                case AssistanceAction.UpdateThreshold:
                    good = this.CurrentItem.UpdateThreshold.Execute();
                    break;
                case AssistanceAction.UpdateActionThreshold:
                    good = this.CurrentItem.UpdateActionThreshold.Execute();
                    break;
                case AssistanceAction.ActionPlotHarvestYearMismatch:
                    good = this.CurrentItem.ActionPlotHarvestYearMismatch.Execute();
                    break;
                case AssistanceAction.AssociatePreviousPlot:
                    good = this.CurrentItem.AssociatePreviousPlot.Execute();
                    break;
                case AssistanceAction.DeletePhytoUse:
                    good = this.CurrentItem.DeletePhytoUse.Execute();
                    break;
                case AssistanceAction.UpdateOldRefPhyto:
                    good = this.CurrentItem.UpdateOldRefPhyto.Execute();
                    break;
            }

            if (good)
            {
                // LoadData ends any pending edit and replaces the entity, which clears the inputs
                // after a successful action.
                LoadData();
            }
        }
        #endregion

        internal void AssistanceActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<AssistanceActionData, InputAssistanceAction.AssistanceActionDataView, AssistanceAction> e)
        {
            // Resetting runs first, so values typed for the previous action do not carry over to
            // the new one.
            this.ResetData();

            if (this.CurrentItem.AssistanceAction == AssistanceAction.UpdateOldRefPhyto)
            {
                // The phyto update list is built only for this action, because it reads the
                // embedded file and queries the phyto service.
                this.SetDomainPhytosToUpdate();
            }
        }

        /// <summary>
        /// Opens an edit on the current item, then clears each sub-action. The first six
        /// sub-actions are dereferenced without a check, so they must be non-null.
        /// UpdateOldRefPhyto is checked because SetDomainPhytosToUpdate may not have created it
        /// yet.
        /// </summary>
        internal void ResetData()
        {
            this.CurrentItem.BeginEdit();
            this.CurrentItem.RenameFarmGroup.ResetData();
            this.CurrentItem.RenameUser.ResetData();
            this.CurrentItem.UpdateThreshold.ResetData();
            this.CurrentItem.UpdateActionThreshold.ResetData();
            this.CurrentItem.ActionPlotHarvestYearMismatch.ResetData();
            this.CurrentItem.AssociatePreviousPlot.ResetData();

            if (this.CurrentItem.UpdateOldRefPhyto != null)
            {
                this.CurrentItem.UpdateOldRefPhyto.ResetData();
            }
        }

        #region Current Service provider

        ServiceProvider _currentServiceProvider;

        /// <summary>
        /// Gets or sets the current service provider.
        /// </summary>
        /// <value>
        /// The current service provider.
        /// </value>
        public ServiceProvider CurrentServiceProvider
        {
            get
            {
                // Falls back lazily to the shared ServiceProvider.Instance. The internal setter
                // lets another provider be assigned instead.
                if (_currentServiceProvider == null)
                {
                    _currentServiceProvider = ServiceProvider.Instance;
                }

                return _currentServiceProvider;
            }
            internal set { _currentServiceProvider = value; }
        }
        #endregion

        public void LoadData()
        {
            // Ends the pending edit before the entity is replaced.
            if (this.CurrentItem != null && this.CurrentItem.IsEditing)
            {
                this.CurrentItem.EndEdit();
            }

            var result = this.InstanceOf<IInputAssistanceActionService>().Load();
            // CheckBusinessResult runs before result.Value is read.
            CheckBusinessResult(result);

            // The farm groups are loaded at full loading level with thresholds ignored. This
            // method passes the result only to CheckBusinessResult and does not keep it.
            var filterFarmgroup = new LookupFarmGroupFilter()
            {
                CanApplyFarmThreshold = false,
                LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Full,
                RespectThreshold = false
            };

            CheckBusinessResult(this.InstanceFor<PV.Core.Third.Farm.LookupFarmGroupDataProvider>(PV.Core.Third.Farm.LookupFarmGroupDataProvider.Description).GetEntities(filterFarmgroup));
            // The loaded value becomes the entity that the sub-action controls edit.
            this.CurrentEntity = result.Value;
        }

        /// <summary>
        /// Builds the list in a fixed order: read the file rows, load the domain phytos whose
        /// national supply id is one of the rows' OldId values, copy the domain id and name onto
        /// the matching rows, then drop the rows that are unmatched or have an unchanged name.
        /// </summary>
        private void SetDomainPhytosToUpdate()
        {
            if (this.CurrentEntity.UpdateOldRefPhyto == null)
            {
                // Created on demand, because the loaded entity may not contain this sub-action
                // yet.
                this.CurrentEntity.UpdateOldRefPhyto = new UpdateOldRefPhyto();
            }

            // On charge les données qui seront mises à jour depuis le fichier.
            this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate = GetDomainPhytoToUpdateFromFile();

            // On charge les produits du domaine correspondant aux produits à mettre à jour.
            var filter = new PhytoFilter()
            {
                NationalSupplyIds = this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate.Select(t => t.OldId).ToList(),
                PhytoInfoLevels = PhytoInfoLevels.PhytoDescription | PhytoInfoLevels.PhytoUsages | PhytoInfoLevels.PhytoWarnings | PhytoInfoLevels.SupplyDescription | PhytoInfoLevels.Codes
            };
            // The info levels include SupplyDescription, which the matching loop below reads for
            // the name and referential id.
            var domainPhytosResult = ServiceProviderHelper<IInputPhytoService>.Instance.LoadPhytos(filter);
            CheckBusinessResult(domainPhytosResult);

            // On fait correspondre les produits à mettre à jour avec les produits du domaine.
            foreach (var phyto in domainPhytosResult.Value.OrderBy(x => x.SupplyDescription.Name))
            {
                // Each domain phyto is paired with the file row whose OldId equals its referential
                // supply id.
                var item = this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate.Find(x => x.OldId.IsEqual(phyto.SupplyDescription.ReferentialSupplyId.Value));
                item.DomainPhytoId = phyto.Id;
                item.DomainPhytoName = phyto.SupplyDescription.Name;
            }

            // On ne conserve dans la liste que les produits du domaine correspondant à un produit du fichier et dont le nom est différent.
            this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate.RemoveAll(x => !x.DomainPhytoId.HasValue || string.Equals(x.DomainPhytoName, x.OldName));

            // An empty result is stored as null, not as an empty list. Otherwise the rows are
            // sorted by domain name. For example, a row with OldName "A" whose domain name is also
            // "A" was removed above, and a row whose domain name is "B" is kept.
            if (this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate.Count == 0)
            {
                this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate = null;
            }
            else
            {
                this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate = this.CurrentEntity.UpdateOldRefPhyto.LanlavikPhytoToUpdate.OrderBy(x => x.DomainPhytoName).ToList();
            }

            // Ends the edit and refreshes, so the view shows the rebuilt list.
            this.EndEdit();
            this.Refresh();
        }

        /// <summary>
        /// Splits on each character of Environment.NewLine, and RemoveEmptyEntries drops the blank
        /// pieces that a CR LF pair leaves. The first line is skipped as a header. Lines with fewer
        /// than four semicolon-separated columns are dropped, and columns after the fourth are
        /// ignored. For example, "g1;Old;g2;New" gives OldId g1, OldName Old, NewId g2 and NewName
        /// New.
        /// </summary>
        private static List<LanlavikPhytoToUpdate> ToLanlavikPhytoToUpdate(string csv)
        {
            return csv.Split(Environment.NewLine.ToArray(), StringSplitOptions.RemoveEmptyEntries)
                      .Skip(1)
                      .Select(line => line.Split(';'))
                      .Where(columns => columns.Length >= 4)
                      .Select(columns =>
                      {
                          Guid oldId;
                          // A non-Guid id in column 0 or column 2 throws FormatException, and the
                          // whole list is lost, not just that line.
                          if (!Guid.TryParse(columns[0], out oldId))
                          {
                              throw new FormatException($"Guid invalide : {columns[0]}");
                          }
                          string oldName = columns[1];
                          Guid newId;
                          if (!Guid.TryParse(columns[2], out newId))
                          {
                              throw new FormatException($"Guid invalide : {columns[2]}");
                          }
                          string newName = columns[3];
                          return new LanlavikPhytoToUpdate()
                          {
                              OldId = oldId,
                              OldName = oldName,
                              NewId = newId,
                              NewName = newName
                          };
                      })
                      .ToList();
        }

        private static List<LanlavikPhytoToUpdate> GetDomainPhytoToUpdateFromFile()
        {
            // The CSV is an embedded resource in the PV.Core.UI assembly. First throws
            // InvalidOperationException if no resource name contains the marker text.
            var assembly = Assembly.Load("PV.Core.UI");
            var resources = assembly.GetManifestResourceNames();
            string csv;
            // The stream is read as UTF-8 and closed before the text is parsed.
            using (var sr = new StreamReader(assembly.GetManifestResourceStream(resources.First(x => x.Contains("OldRefPhytoToUpdate"))), new UTF8Encoding()))
            {
                csv = sr.ReadToEnd();
            }
            return ToLanlavikPhytoToUpdate(csv);
        }
    }
}
