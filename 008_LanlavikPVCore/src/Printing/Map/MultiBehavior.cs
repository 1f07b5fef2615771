/*
 * Combines several request behaviors into one: each request callback is passed on, with the same
 * sender and event arguments, to every entry of RequestBehaviors in list order. The list is the
 * only shared state. It must be assigned before any callback or Dispose runs, because a null list
 * makes the foreach loops throw NullReferenceException. Disposing passes disposal on to the
 * entries and then empties the list.
 */
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.Map
{
    public class MultiBehavior : IRequestBehavior, IDisposable
    {
        /// <summary>
        /// The class never creates this list; callers assign and fill it. List order is call order,
        /// and an entry added twice is called twice per event and disposed twice.
        /// </summary>
        public List<IRequestBehavior> RequestBehaviors { get; set; }

        #region IDisposable members

        /// <summary>
        /// Makes repeated Dispose calls, and a finalizer run after an explicit Dispose, do nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Passes false so the finalizer never touches the entries, which may already have been
        /// finalized because finalization order is not defined.
        /// </summary>
        ~MultiBehavior()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // The flag is set on both paths below, so whichever of Dispose or the finalizer runs
            // first is the only one that does any work.
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (IRequestBehavior behavior in RequestBehaviors)
                    {
                        // Entries that do not implement IDisposable are skipped, not treated as
                        // errors.
                        IDisposable disposable = behavior as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    // After the list is emptied, every callback below loops over nothing, so calls
                    // on a disposed instance do nothing instead of reaching disposed entries.
                    RequestBehaviors.Clear();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The entries were already released above, so the finalizer has nothing left to do;
            // suppressing it avoids the extra finalization pass.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable members

        #region IRequestBehavior members

        /// <summary>
        /// All callbacks follow this pattern: each entry receives the same e, so an entry sees any
        /// changes that earlier entries made to it. An exception from one entry stops the loop, and
        /// the remaining entries are not called for that event.
        /// </summary>
        public void NeedSchema(object sender, NeedSchemaEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedSchema(sender, e);
            }
        }

        public void NeedFileAttachment(object sender, NeedFileAttachmentEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedFileAttachment(sender, e);
            }
        }

        public void NeedArrayOccurrenceData(object sender, NeedArrayOccurrenceDataEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedArrayOccurrenceData(sender, e);
            }
        }

        public void NeedBackground(object sender, NeedBackgroundEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedBackground(sender, e);
            }
        }

        public void NeedDetailFieldsData(object sender, NeedDetailFieldsDataEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedDetailFieldsData(sender, e);
            }
        }

        public void NeedDetailOccurrenceData(object sender, NeedDetailOccurrenceDataEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedDetailOccurrenceData(sender, e);
            }
        }

        public void NeedDisplayFormatOverload(object sender, NeedDisplayFormatOverLoadEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedDisplayFormatOverload(sender, e);
            }
        }

        public void NeedDisplayFormatStyles(object sender, NeedDisplayFormatStyleEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedDisplayFormatStyles(sender, e);
            }
        }

        public void NeedGraphicStyles(object sender, NeedGraphicStyleEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedGraphicStyles(sender, e);
            }
        }

        public void NeedIterationOccurrenceData(object sender, NeedIterationOccurrenceDataEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedIterationOccurrenceData(sender, e);
            }
        }

        public void NeedReport(object sender, NeedReportEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedReport(sender, e);
            }
        }

        public void NeedUniqueFieldsData(object sender, NeedUniqueFieldsDataEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedUniqueFieldsData(sender, e);
            }
        }

        /// <summary>
        /// Called at the end of a document, and InitializeDocument at its start; both pass the
        /// event to each entry in list order.
        /// </summary>
        public void FinalizeDocument(object sender, DocumentEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.FinalizeDocument(sender, e);
            }
        }

        public void FinalizeReport(object sender, ReportEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.FinalizeReport(sender, e);
            }
        }

        public void InitializeDocument(object sender, DocumentEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.InitializeDocument(sender, e);
            }
        }

        public void InitializeReport(object sender, ReportEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.InitializeReport(sender, e);
            }
        }

        public void NeedTilesInfoField(object sender, NeedTilesInfoFieldEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedTilesInfoField(sender, e);
            }
        }

        /// <summary>
        /// Same fan-out as NeedTilesInfoField. With an empty list, no entry fills in e, so it stays
        /// as the caller created it.
        /// </summary>
        public void NeedTileDataField(object sender, NeedTileDataFieldEventArgs e)
        {
            foreach (IRequestBehavior behavior in RequestBehaviors)
            {
                behavior.NeedTileDataField(sender, e);
            }
        }

        #endregion IRequestBehavior members
    }
}
