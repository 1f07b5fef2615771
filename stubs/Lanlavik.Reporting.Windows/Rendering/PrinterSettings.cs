// Stand-in for Lanlavik.Reporting.Rendering.PrinterSettings: the printer a document is printed on (its print queue) and the
// ticket it prints with, saved to and read from a stream: a version (1), the queue's full name, then the ticket's XML.
using System;
using System.IO;
using System.Printing;
using System.Printing.Interop;

namespace Lanlavik.Reporting.Rendering
{
    public class PrinterSettings : IDisposable
    {
        private const short Version = 1;

        /// <summary>Settings on the default print queue, with its default ticket.</summary>
        public PrinterSettings()
        {
        }

        /// <summary>Settings read from a stream written by <see cref="SaveTo"/>; a stream of another version gives the defaults.</summary>
        public PrinterSettings(Stream stream)
        {
            stream.Position = 0;
            var reader = new BinaryReader(stream);
            if (reader.ReadInt16() != Version)
            {
                return;
            }
            PrintQueueName = reader.ReadString();
            if (stream.Position < stream.Length)
            {
                var ticket = new MemoryStream();
                stream.CopyTo(ticket);
                ticket.Position = 0;
                PrintTicket = new PrintTicket(ticket);
            }
        }

        /// <summary>Full name of the print queue; empty for the default queue.</summary>
        public string PrintQueueName { get; set; } = string.Empty;

        private PrintQueue _printQueue;

        /// <summary>The print queue: the one named, else the default queue of the machine.</summary>
        public PrintQueue PrintQueue
        {
            get
            {
                if (_printQueue == null)
                {
                    _printQueue = string.IsNullOrEmpty(PrintQueueName)
                        ? LocalPrintServer.GetDefaultPrintQueue()
                        : new PrintQueue(new LocalPrintServer(), PrintQueueName);
                }
                return _printQueue;
            }
            set
            {
                _printQueue = value;
                PrintQueueName = value?.FullName ?? string.Empty;
            }
        }

        /// <summary>The ticket printed with; the queue's user ticket when none was saved.</summary>
        public PrintTicket PrintTicket { get; set; }

        /// <summary>Writes the settings: version, queue name, ticket.</summary>
        public void SaveTo(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(Version);
            writer.Write(PrintQueueName ?? string.Empty);
            writer.Flush();
            PrintTicket?.SaveTo(stream);
        }

        /// <summary>Converts the settings' ticket to the queue's device mode (throws when the queue cannot take it).</summary>
        public static byte[] ConvertPrintTicketToAsciiStringDevMode(PrinterSettings printerSettings)
        {
            PrintQueue queue = printerSettings.PrintQueue;
            PrintTicket ticket = printerSettings.PrintTicket ?? queue.UserPrintTicket;
            using (var converter = new PrintTicketConverter(queue.FullName, queue.ClientPrintSchemaVersion))
            {
                return converter.ConvertPrintTicketToDevMode(ticket, BaseDevModeType.UserDefault);
            }
        }

        /// <summary>Releases the print queue taken.</summary>
        public void Dispose()
        {
            _printQueue?.Dispose();
            _printQueue = null;
            GC.SuppressFinalize(this);
        }
    }
}
