using Microsoft.Samples.Printing.PrinterExtension.Types;
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete.Functions
{
    class UCDEGetUPB : UCDEGetQPB
    {
        /// <summary>
        /// Reads the named user properties; the request and the RESULT are those of UCDEGetQPB.
        /// </summary>
        protected override IPrinterPropertyBag GetPropertyBag(IPrinterExtensionContext context)
        {
            return context.UserProperties;
        }
    }
}
