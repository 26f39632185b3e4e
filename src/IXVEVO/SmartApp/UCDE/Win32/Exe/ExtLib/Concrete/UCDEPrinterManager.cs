/*
 * Starts the printer extension event flow for one run of the application. The constructor reads
 * the call's argument, subscribes to queue enumeration, and enables events for a driver GUID; that
 * GUID is the built-in default unless the input XML supplies PARAM/DRIVER_ID. When queues are
 * enumerated, the handler binds each queue context to the argument and runs the command that the
 * factory builds for the argument's type. Whatever the outcome, the handler then shuts the
 * application down on the UI thread. The manager, argument and factory are static and shared by
 * every instance.
 */
using Microsoft.Samples.Printing.PrinterExtension;
using System;
using System.Windows;
using System.Xml.Linq;
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete
{
    class UCDEPrinterManager
    {
        private const string PrinterDriverID = "{843381EB-3290-4FE6-A157-D40CFD70287A}";

        private static PrinterExtensionManager manager = null;
        private static InterfaceArgument argument = null;
        private static UCDECreateFactory functionFactory = null;

        public UCDEPrinterManager(StartupEventArgs e)
        {
            // The argument is read from shared memory only on the first construction; later
            // instances reuse it.
            if (argument == null)
            {
                argument = AggregationModel.Instance.ReadArgumentFromSharedMemory(e);
            }
            functionFactory = new UCDEFunctionCreateFactory();
            if (functionFactory == null)
                return;
            if (null == manager)
            {
                manager = new PrinterExtensionManager();
            }

            manager.OnPrinterQueuesEnumerated += new
                EventHandler<PrinterQueuesEnumeratedEventArgs>(OnPrinterEnumEvent);

            string driverID = PrinterDriverID;
            string idStr = "";

            if (IsDriverID(argument, out idStr))
            {
                driverID = idStr;
            }

            // Guid.Parse throws FormatException when DRIVER_ID is not a valid GUID, so the
            // constructor fails instead of falling back to the default.
            manager.EnableEvents(Guid.Parse(driverID));
        }

        public void Dispose()
        {
            manager.DisableEvents();
            manager = null;
        }

        static UCDEPrinterManager()
        {
        }

        protected bool IsDriverID(InterfaceArgument argument, out string driverID)
        {
            bool isIDExist = false;
            driverID = "";
            if (argument == null)
                return isIDExist;
            var inputArg = (argument as PropertiesArgument).InDataArg;
            var doc = XDocument.Parse(inputArg.XmlDocument.ToString());
            XElement idElement = doc.Element("PARAM")?.Element("DRIVER_ID");
            if (!string.IsNullOrEmpty(idElement?.Value))
            {
                driverID = idElement.Value;
                isIDExist = true;
            }
            return isIDExist;
        }

        protected void OnPrinterEnumEvent(object sender,
            PrinterQueuesEnumeratedEventArgs eventArgs)
        {
            try
            {
                foreach (var context in eventArgs)
                {
                    // Each enumerated queue overwrites the argument's printer context and runs a
                    // fresh command, so with several queues the command runs once per queue.
                    if (null != argument)
                    {
                        (argument as PropertiesArgument).SetPrinterInformation(context);
                        functionFactory.CreateUCDEFunction(argument.ArgumentType)?.Run(argument);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }
        }
    }
}
