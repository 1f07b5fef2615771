/*
 * Prepares the active substance entry form: before loading, it asks a service which active
 * substance ids still need creating and creates phyto compositions for them in batches behind a
 * full-screen progress dialog, then hands loading to the form's module. The module is created in
 * the constructor. A one-time Loaded handler may hide the WriteXml navigator button depending on a
 * rights check.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.Reporting;
using Lanlavik.Reporting.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    public partial class InputActiveSubstanceForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {
        #region Initialization

        // Initializes module
        private void InitializeModule()
        {
            Module = new InputActiveSubstanceModule();
        }

        /// <summary>
        /// Gets or sets the InputActiveSubstanceModule
        /// </summary>
        public InputActiveSubstanceModule Module
        {
            get
            {
                return (InputActiveSubstanceModule)(object)InternalModule;
            }
            set
            {
                // The same instance is stored both as the PV module and as the base UI module, and
                // the getter reads it back through the base property.
                InternalPVModule = value;

                base.InternalModule = (Lanlavik.Windows.Data.Internal.IUIModule)value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputActiveSubstanceForm"/> class.
        /// </summary>
        public InputActiveSubstanceForm()
        {
            InitializeComponent();
            this.InitializeModule();
            this.Loaded += new RoutedEventHandler(InputActiveSubstanceForm_Loaded);
        }

        private void InputActiveSubstanceForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes this handler run only for the first Loaded event, even if
            // WPF raises Loaded again.
            this.Loaded -= new RoutedEventHandler(InputActiveSubstanceForm_Loaded);
            if (!FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, "13"))
            {
                // Bitwise removal clears only the WriteXml flag and leaves the other navigator
                // buttons as they were.
                this.Navigator.Buttons = this.Navigator.Buttons & ~Lanlavik.Windows.Controls.NavigatorButtons.WriteXml;
            }
        }
        private static string GetResourceString(string key)
        {
            return ApplicationResources.Instance.GetString(key);
        }
        protected override bool LoadData()
        {
            // When this query fails or returns null, nothing is created and the method returns
            // false without loading the module.
            BusinessResult<HashSet<Guid>> createActiveSubstanceResult = ServiceProviderHelper<IInputActiveSubstanceService>.Instance.GetActiveSubstanceIdsToCreate();

            if (createActiveSubstanceResult.IsSuccess && createActiveSubstanceResult.Value != null)
            {
                // If there's some ActiveSubstance to generate
                if (createActiveSubstanceResult.Value.Any())
                {
                    IWaitService waitService = Lanlavik.Wait.DefaultWaitService;
                    try
                    {
                        //We get the number of NationalPhyto to create per round
                        var nbPhytoPerCreationRoundResult = ServiceProviderHelper<IThresholdService>.Instance.GetThresholdValue(ThresholdConcept.PhytoCompositionsFromNationalPhytosCreationNumberPerRound);
                        // The threshold result is merged into the main result, so the IsSuccess
                        // check below also covers the threshold lookup.
                        createActiveSubstanceResult.Merge(nbPhytoPerCreationRoundResult);

                        if (createActiveSubstanceResult.IsSuccess)
                        {
                            var nbPhytoPerCreationRound = nbPhytoPerCreationRoundResult.Value;

                            //We are going to create Phyotcomposition for NationalPhyto (v2) in multiple round to show a progress bar to the user,
                            //the wanted increment used by the progress bar during the creation is equal to the number of ActiveSubstance per creation rounds
                            var creationRounds = (createActiveSubstanceResult.Value.Count / nbPhytoPerCreationRound) + (createActiveSubstanceResult.Value.Count % nbPhytoPerCreationRound == 0 ? 0 : 1);

                            waitService.EnableWaitStatus();
                            // The dialog's total is the round count, so each ProgressOne below
                            // advances it by one batch.
                            waitService.Start(WaitDialogMode.Fullscreen, default(WaitOptions), creationRounds, string.Empty, GetResourceString("Core.Supply.ActiveSubstance.Message.ActiveSubstanceCreationMessage"));

                            for (int i = 0; i < creationRounds; i++)
                            {
                                // Batch i skips i * size ids and takes the next size: with 25 ids
                                // and size 10, round 2 sends the last 5.
                                createActiveSubstanceResult.Merge(ServiceProviderHelper<IInputPhytoService>.Instance.AddPhytoCompositionsFromNationalPhytos(
                                    createActiveSubstanceResult.Value.Skip(i * nbPhytoPerCreationRound).Take(nbPhytoPerCreationRound)));
                                
                                // The first failed round ends creation, so later batches are not
                                // sent and progress is not advanced for it.
                                if (!createActiveSubstanceResult.IsSuccess)
                                    break;

                                waitService.ProgressOne();
                            }
                        }
                    }
                    finally
                    {
                        // Running these in finally closes the dialog after success, an early break
                        // or an exception.
                        waitService.Stop();
                        waitService.DisableWaitStatus();
                    }
                }

                // Module data is loaded even when creation was skipped or stopped partway through.
                return this.Module.LoadData();
            }

            return false;
        }

        #endregion Initialization
    }
}
