// Stand-in for Windows' printer-extension COM library: the print spooler is a list of installed
// queues (InstalledQueues) that a test fills, and a report comes on a thread-pool thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PrinterExtensionLib
{
    public delegate void PrinterQueuesEnumeratedEventHandler(IPrinterExtensionContext[] contexts);

    public class PrinterExtensionManager
    {
        public static readonly List<PrinterQueue> InstalledQueues = new List<PrinterQueue>();

        private volatile bool _enabled;

        public event PrinterQueuesEnumeratedEventHandler OnPrinterQueuesEnumerated;

        /// <summary>
        /// Reports a context for each installed queue whose driver is printerDriverId; none for a
        /// driver with no queue.
        /// </summary>
        public void EnableEvents(Guid printerDriverId)
        {
            _enabled = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                IPrinterExtensionContext[] contexts = InstalledQueues
                    .Where(queue => queue.DriverId == printerDriverId)
                    .Select(queue => (IPrinterExtensionContext)new PrinterExtensionContext(queue))
                    .ToArray();
                if (_enabled && OnPrinterQueuesEnumerated != null)
                {
                    OnPrinterQueuesEnumerated.Invoke(contexts);
                }
            });
        }

        public void DisableEvents()
        {
            _enabled = false;
        }
    }
}
