/*
 * Lets listeners subscribe to the static LookupHarvestYearModule.HarvestYearsChanged event through
 * WPF's weak event pattern, so the event does not keep them alive. One manager per type is created
 * lazily and registered with SetCurrentManager. It attaches to the static event when the first
 * handler arrives for the null source and forwards each raise to the weakly held handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    public class LookupHarvestYearModuleWeakEventManager : WeakEventManager
    {
        private LookupHarvestYearModuleWeakEventManager()
        {
        }

        public static void AddHandler(EventHandler<EventArgs> handler)
        {
            // The source is null because the event is static, so all handlers share that single
            // source entry.
            CurrentManager.ProtectedAddHandler(null, handler);
        }

        public static void RemoveHandler(EventHandler<EventArgs> handler)
        {
            CurrentManager.ProtectedRemoveHandler(null, handler);
        }

        private static LookupHarvestYearModuleWeakEventManager CurrentManager
        {
            get
            {
                Type manager = typeof(LookupHarvestYearModuleWeakEventManager);
                LookupHarvestYearModuleWeakEventManager currentManager = (LookupHarvestYearModuleWeakEventManager)GetCurrentManager(manager);

                if (currentManager == null)
                {
                    currentManager = new LookupHarvestYearModuleWeakEventManager();
                    SetCurrentManager(manager, currentManager);
                }

                return currentManager;
            }
        }

        protected override WeakEventManager.ListenerList NewListenerList()
        {
            // A typed ListenerList<EventArgs> matches the EventHandler<EventArgs> handlers that
            // AddHandler accepts.
            return new WeakEventManager.ListenerList<EventArgs>();
        }

        protected override void StartListening(object source)
        {
            LookupHarvestYearModule.HarvestYearsChanged += this.LookupHarvestYearModule_HarvestYearsChanged;
        }

        protected override void StopListening(object source)
        {
            LookupHarvestYearModule.HarvestYearsChanged -= this.LookupHarvestYearModule_HarvestYearsChanged;
        }

        private void LookupHarvestYearModule_HarvestYearsChanged(object sender, EventArgs e)
        {
            this.DeliverEvent(null, e);
        }
    }
}
