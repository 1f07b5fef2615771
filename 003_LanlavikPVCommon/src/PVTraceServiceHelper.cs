/*
 * Writes trace lines at TraceLevel.Critical that carry the current service context (DomainId,
 * ClientId, UserId) and the executing assembly's version. TraceSpecialCharMessage and
 * TracePrepareGRC build a title and a message and pass them to TraceMessage.
 */
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.ServiceModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Helper de trace
    /// </summary>
    public static class PVTraceServiceHelper
    {
        /// <summary>
        /// Trace le message
        /// </summary>
        public static void TraceMessage(string title, string message)
        {
            // Placeholders 1 to 3 read ServiceContext.Current directly, so a current context must
            // exist when tracing.
            string traceMessage = @"
{0}
[DomainId = {1}] [ClientId = {2}] [UserId = {3}] [Version Application = {4}]
Message :
{5}";

            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, traceMessage,
                                   title,
                                   ServiceContext.Current.DomainId,
                                   ServiceContext.Current.ClientId,
                                   ServiceContext.Current.UserId,
                                   Assembly.GetExecutingAssembly().GetName().Version.ToString(3),
                                   message), TraceLevel.Critical);
        }

        /// <summary>
        /// Trace l'insertion d'un caractère spécial
        /// </summary>
        public static void TraceSpecialCharMessage(List<Guid> id, string label, string stackTrace)
        {
            // The label is followed by its character codes so that hidden characters show, e.g.
            // "Aé" gives "65,233"; a null id list prints as empty.
            TraceMessage(
                            string.Format(CultureInfo.InvariantCulture, "Insertion de caractères spéciaux sur l'entité\r\n[Id = {0}] [Nom = '{1}' ({2})]",
                                id == null ? string.Empty : string.Join(",", id),
                                label,
                                string.IsNullOrEmpty(label) ? string.Empty : string.Join(",", label.ToCharArray().Select(item => (int)item))),
                            stackTrace
                        );
        }

        /// <summary>
        /// Trace la préparation d'une GRC
        /// </summary>
        public static void TracePrepareGRC(Concept concept, int addedCount, int updatedCount, int deletedCount)
        {
            string traceTitle = ApplicationResources.Instance.GetString("External.GRC.PrepareGRCTitle");
            string traceMessage = string.Empty;

            // Plot and ActionComputed have resource texts of their own, and every other concept
            // uses the generic one; each is filled with the added, updated and deleted counts.
            switch (concept)
            {
                case Concept.Plot:
                    traceMessage = ApplicationResources.Instance.GetString("External.GRC.PrepareGRCPlotMessage", addedCount, updatedCount, deletedCount);
                    break;

                case Concept.ActionComputed:
                    traceMessage = ApplicationResources.Instance.GetString("External.GRC.PrepareGRCActionMessage", addedCount, updatedCount, deletedCount);
                    break;

                default:
                    traceMessage = ApplicationResources.Instance.GetString("External.GRC.PrepareGRCMessage", addedCount, updatedCount, deletedCount);
                    break;
            }

            TraceMessage(traceTitle, traceMessage);
        }
    }
}
