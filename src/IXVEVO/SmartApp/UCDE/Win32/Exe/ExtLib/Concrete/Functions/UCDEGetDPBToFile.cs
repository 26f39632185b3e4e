using Microsoft.Samples.Printing.PrinterExtension.Types;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete.Functions
{
    class UCDEGetDPBToFile : UCDEGetUPBToFile
    {
        /// <summary>
        /// Writes the named driver properties into their files; a name that the driver bag lacks
        /// comes out as FileNotFoundException and ends in FAIL.
        /// </summary>
        protected override IPrinterPropertyBag GetPropertyBag(IPrinterExtensionContext context)
        {
            return context.DriverProperties;
        }
    }
}
