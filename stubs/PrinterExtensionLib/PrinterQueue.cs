// Stand-in for Windows' printer-extension COM library: an installed print queue with its driver ID
// and its queue, driver and user property bags. It has no device.
using System;

namespace PrinterExtensionLib
{
    public class PrinterQueue
    {
        private readonly string _name;
        private readonly Guid _driverId;
        private readonly PrinterPropertyBag _queueProperties = new PrinterPropertyBag();
        private readonly PrinterPropertyBag _driverProperties = new PrinterPropertyBag();
        private readonly PrinterPropertyBag _userProperties = new PrinterPropertyBag();

        public PrinterQueue(string name, Guid driverId)
        {
            _name = name;
            _driverId = driverId;
        }

        public string Name
        {
            get { return _name; }
        }

        public Guid DriverId
        {
            get { return _driverId; }
        }

        /// <summary>
        /// This stub always returns zero, whereas the Windows printer queue's Handle gives the
        /// queue's handle.
        /// </summary>
        public IntPtr Handle
        {
            get { return IntPtr.Zero; }
        }

        public IPrinterPropertyBag DriverProperties
        {
            get { return _driverProperties; }
        }

        public IPrinterPropertyBag UserProperties
        {
            get { return _userProperties; }
        }

        public IPrinterPropertyBag GetProperties()
        {
            return _queueProperties;
        }

        public void SendBidiQuery(string bidiQuery)
        {
            // No device: the query goes nowhere and no response comes back.
        }
    }

    public interface IPrinterExtensionContext
    {
        PrinterQueue PrinterQueue { get; }
        IPrinterPropertyBag DriverProperties { get; }
        IPrinterPropertyBag UserProperties { get; }
    }

    internal class PrinterExtensionContext : IPrinterExtensionContext
    {
        private readonly PrinterQueue _queue;

        public PrinterExtensionContext(PrinterQueue queue)
        {
            _queue = queue;
        }

        public PrinterQueue PrinterQueue
        {
            get { return _queue; }
        }

        public IPrinterPropertyBag DriverProperties
        {
            get { return _queue.DriverProperties; }
        }

        public IPrinterPropertyBag UserProperties
        {
            get { return _queue.UserProperties; }
        }
    }
}
