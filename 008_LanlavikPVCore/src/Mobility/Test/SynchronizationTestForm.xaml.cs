/*
 * Test form that builds a synchronization module, loads its data, runs it on a button click and
 * shows the outcome in a dialog. It also copies a chosen JSON file into the Parameters of the
 * module's current item. The constructor must create the module before LoadData, since Module only
 * casts InternalModule and has nothing to reach before then. Both click handlers work through
 * Module, so they rely on that order.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Mobility.Test.SynchronizationTest;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Mobility.Test
{
    public partial class SynchronizationTestForm : UIForm
    {
        /// <summary>
        /// The cast gives null before InitializeModule has run, and throws InvalidCastException if
        /// InternalModule holds another module type.
        /// </summary>
        public SynchronizationTestModule Module
        {
            get
            {
                return (SynchronizationTestModule)InternalModule;
            }
        }
        public SynchronizationTestForm()
        {
            InitializeComponent();
            InitializeModule();
            this.Module.LoadData();
        }

        private void InitializeModule()
        {
            InternalModule = UIModuleFactory.CreateModule<SynchronizationTestModule>();
        }

        private void ExtendedButton_Click(object sender, RoutedEventArgs e)
        {
            // The message is filled by a SyncTaskException or by success, and any other
            // exception propagates after the finally block has run, with no message shown.
            String syncMessage = String.Empty;
            try
            {
                Hourglass.StartWait();

                this.Module.Execute();
                syncMessage = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.ExecutionOk");
            }
            catch (SyncTaskException ex)
            {
                syncMessage = ex.Message;
            }
            finally
            {
                // StopWait sits in finally, so the wait cursor is cleared even when Execute
                // throws.
                Hourglass.StopWait();
                if (!String.IsNullOrEmpty(syncMessage))
                {
                    DialogBox.ShowMessage(syncMessage);
                }
            }
        }

        private void SetJsonInButton_Click(object sender, RoutedEventArgs e)
        {
            // This localized string becomes the file dialog's title.
            string jsonSearchPath = ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.RefStreamChoice");
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = jsonSearchPath,
                Multiselect = false,
                Filter = "JSON (json)|*.json"
            })
            {
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    System.IO.Stream jsonStream = null;
                    try
                    {
                        // Keeping the stream in jsonStream lets the finally block dispose it if
                        // building the StreamReader fails.
                        if ((jsonStream = openFileDialog.OpenFile()) != null)
                        {
                            using (StreamReader reader = new StreamReader(jsonStream))
                            {
                                // Once the reader owns the stream, clearing jsonStream stops the
                                // finally block from disposing it a second time; disposing the
                                // reader closes it.
                                jsonStream = null;
                                // The item is put into edit mode before Parameters takes the whole
                                // file text as one string.
                                this.Module.CurrentItems.CurrentItem.BeginEdit();
                                this.Module.CurrentItems.CurrentItem.Parameters = reader.ReadToEnd();
                            }
                            // The confirmation appears only when OpenFile gave a stream;
                            // cancelling the dialog shows nothing.
                            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Mobility.DeviceSyncInfoForm.CopyJsonInExecutionOk"));
                        }
                    }
                    finally
                    {
                        if (jsonStream != null)
                        {
                            jsonStream.Dispose();
                        }
                    }
                }
            }
        }
    }
}
