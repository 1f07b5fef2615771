namespace Lanlavik.PV.Core.Economic
{
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common.Economic;

    public static class UpdateEconomicUIHelper
    {
        /// <summary>
        /// Wraps the given concept in new event arguments and passes them to the
        /// economic-data-changed notifier instance that the supplied context returns for that
        /// notifier description.
        /// </summary>
        public static void EconomicConceptNotify(EconomicConcept economicConcept, ObjectContext context)
        {
            EconomicNotifierEventArgs eventArgs = new EconomicNotifierEventArgs();
            eventArgs.EconomicConcept = economicConcept;
            context.InstanceFor(EconomicDataChangedNotifierDescriptions.EconomicDataChangedNotifierDescription).Notify(eventArgs);
        }
    }
}
